using System;
using UnityEngine;

namespace quarefen.tools.networking
{
    /// <summary>
    /// Follows the device's network reachability and tells when the connection comes or goes.
    /// Created on first use on a hidden object that survives scene loads.
    /// </summary>
    public class InternetConnectivityChecker : MonoBehaviour
    {
        private static InternetConnectivityChecker instance;

        public static InternetConnectivityChecker Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<InternetConnectivityChecker>();
                }
                if (!instance)
                {
                    GameObject go = new GameObject("InternetConnectivityChecker");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<InternetConnectivityChecker>();
                }
                return instance;
            }
        }

        public bool IsConnectedToInternet { get; private set; }

        /// <summary>
        /// Raised with the new state each time it changes.
        /// </summary>
        public event Action<bool> OnConnectionStatusChanged;

        void Awake()
        {
            IsConnectedToInternet = IsReachable();
        }

        void Update()
        {
            bool connected = IsReachable();
            if (connected != IsConnectedToInternet)
            {
                IsConnectedToInternet = connected;
                OnConnectionStatusChanged?.Invoke(connected);
            }
        }

        private static bool IsReachable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
