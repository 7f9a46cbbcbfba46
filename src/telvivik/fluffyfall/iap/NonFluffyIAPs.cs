/*
 * An asset created from the editor menu holding the purchases that are neither skins nor bundles.
 * Each entry has a generic name, per-store ids and a type that the purchase manager looks up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.iap {
    [CreateAssetMenu(menuName = "Data/Non Fluffy IAPs")]
    public class NonFluffyIAPs : ScriptableObject {
        public List<NonFluffyIAP> iaps;

        /// <summary>
        /// Linear scan that returns the first entry with the type, or null when none has it.
        /// </summary>
        public NonFluffyIAP GetNonFluffyIAPByType(NonFluffyIAPType type) {
            foreach(NonFluffyIAP p in iaps) {
                if(p.type == type) {
                    return p;
                }
            }

            return null;
        }
    }

    [System.Serializable]
    public class NonFluffyIAP {
        public string name;
        public string androidIAP;
        public string iOSIAP;
        public NonFluffyIAPType type;
    }
}
