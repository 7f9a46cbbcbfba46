using System;
using quarefen.core;
using UnityEngine;

namespace quarefen.services.remote
{
    /// <summary>
    /// Reads the values of the remote settings the device last received.
    /// </summary>
    public class RemoteSettingsService : Service
    {
        protected override void DoInit()
        {
        }

        /// <summary>
        /// Null when the remote settings have no such key.
        /// </summary>
        public RemoteSetting this[string key]
        {
            get
            {
                if (Array.IndexOf(RemoteSettings.GetKeys(), key) < 0)
                {
                    return null;
                }
                return new RemoteSetting(RemoteSettings.GetString(key));
            }
        }
    }

    /// <summary>
    /// One remote value, as received.
    /// </summary>
    public class RemoteSetting
    {
        private readonly string value;

        public RemoteSetting(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// False for anything but "true" (any case) or "1".
        /// </summary>
        public bool GetBool()
        {
            bool result;
            return bool.TryParse(value, out result) ? result : value == "1";
        }
    }
}
