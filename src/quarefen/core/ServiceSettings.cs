/*
 * Settings asset with an enabled flag that is serialized but hidden in the Inspector, exposed
 * through IsEnabled.
 */
using UnityEngine;

namespace quarefen.core
{
    public class ServiceSettings : ScriptableObject, IEnableable
    {
        [HideInInspector]
        [SerializeField]
        bool enabled;

        public bool IsEnabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
    }
}
