/*
 * Finds settings through Unity Resources under one name: LoadAsset loads the single database asset
 * there, and LoadServiceSettings loads every ServiceSettings asset at that path into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace quarefen.core
{
    [Serializable]
    public class ServiceSettingsDatabase : ScriptableObject
    {
        public const string INSTANCE_NAME = "Service Settings Database";

        public static ServiceSettingsDatabase LoadAsset()
        {
            return Resources.Load<ServiceSettingsDatabase>(INSTANCE_NAME);
        }

        public static List<ServiceSettings> LoadServiceSettings()
        {
            return Resources.LoadAll<ServiceSettings>(INSTANCE_NAME).ToList();
        }
    }
}
