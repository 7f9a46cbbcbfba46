using System;
using AOT;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PublishingSDK {

    /// <summary>
    /// This is the main integration class for the PublishingSDK.
    ///
    /// Note: It should NOT be instantiated directly but rather by using the static CreateInstance factory method.
    /// It defines both static constants that should be used and non-static methods that must be called to accomplish
    /// specific functionality that this SDK provides.
    /// </summary>
    public class PublishingSDK
    {
        #region Constructor, singleton and setup
        /// <summary>
        /// The singleton class instance.
        /// </summary>
        private static PublishingSDK instance = null;

        /// <summary>
        /// Private class constructor should not be used.
        /// </summary>
        private PublishingSDK()
        {
              
        }

        /// <summary>
        /// Factory method for SDK interface instantiation.
        /// </summary>
        /// <param name="gameKey">The game key.</param>
        /// <param name="gameVersion">The game version number. Must contain only numbers and dots.</param>
        /// <param name="gameLanguage">Game's startup language.</param>
        /// <param name="enableTestMode">Loading ads in test mode.</param>
        /// <param name="listener">Callback listener. All SDK-generated event (Ad state changed) will be sent here.</param>
        /// <returns>On success, returns an instance of the publishing SDK interface; null otherwise.</returns>
        public static PublishingSDK CreateInstance(string gameKey, string gameVersion, GameLanguage gameLanguage, bool enableTestMode, IPublishingListener listener)
        {
            // A second call while an instance exists returns null without reporting an error to
            // the new listener.
            if (instance != null)
                return null;

            // Check some input parameters.
            if (listener == null || string.IsNullOrEmpty(gameKey) || string.IsNullOrEmpty(gameVersion))
            {
                // With no listener there is nowhere to report the error, so the call only returns
                // null.
                if (listener != null)
                    listener.OnError(SDKErrorCode.INVALID_PARAMETERS, string.Empty);
                return null;
            }

            // The Android support class must be initialized with the current activity before any
            // native entry point is used.
            if (!InitializeUnitySupport())
            {
                listener.OnError(SDKErrorCode.ERROR_LOADING_NATIVE_LIBRARY, string.Empty);
                return null;
            }

            // Delegate functionality to the native library.
            RegisterCallbacks();
            // Callbacks are registered before init so that events raised during
            // PublishingSDK_Unity_Init can already reach the listener.
            Listener.RegisterCallbacks();
            Listener.SetListener(listener);
            // If native init fails, no error is reported and instance stays null, so a later call
            // may retry.
            if (!PublishingSDK_Unity_Init(gameKey, gameVersion, (int)gameLanguage, enableTestMode))
                return null;

            instance = new PublishingSDK();
            return instance;
        }
            
        /// <summary>
        /// Initialize Unity support on Android.
        /// </summary>
        private static bool InitializeUnitySupport()
        {
            // Any failure in the JNI lookup or call, including when not running on Android, is
            // reported as false rather than thrown.
            try
            {
                AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass cls_UnitySupport = new AndroidJavaClass("com.ixtarex.PublishingSDK.UnitySupport");
                cls_UnitySupport.CallStatic("Init", currentActivity);
            }
            catch (Exception) {
                return false;
            }
            return true;
        }
        #endregion


        #region Methods

        /// <summary>
        /// Show a banner at the ballpark coordinates given by the publishig team.
        /// </summary>
        /// <param name="location">The location as provided by the publisher.</param>
        /// <param name="xOffset">The offset from the left side of the screen.</param>
        /// <param name="yOffset">The offset from the top of the screen.</param>
        /// <param name="align">"top", "bottom"</param>
        public void ShowBanner(string location, int xOffset, int yOffset, AdAlign align)
        {
            // Every public call checks isClosed first; once Close has run, each call reports
            // CLOSED_SDK instead of reaching the native library.
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(location))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid location");
                return;
            }

            PublishingSDK_Unity_ShowBanner(location, xOffset, yOffset, (int)align);
        }

        /// <summary>
        /// Show a fullscreen ad.
        /// </summary>
        /// <param name="location">The location as provided by the publisher.</param>
        public void ShowInterstitial(string location)
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(location))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid location");
                return;
            }

            PublishingSDK_Unity_ShowInterstitial(location);
        }

        /// <summary>
        /// Show a video ad.
        /// The user should be awarded when the event IncentivizedAdFinished is received.
        /// </summary>
        /// <param name="location">The location as provided by the publisher.</param>
        public void ShowIncentivizedAd(string location)
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(location))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid location");
                return;
            }

            PublishingSDK_Unity_ShowIncentivizedAd(location);
        }

        /// <summary>
        /// Checks if an incentivized ad is available or not.
        /// </summary>
        /// <param name="location">The location as provided by the publisher.</param>
        public void CheckIncentivizedAdAvailable(string location)
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(location))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid location");
                return;
            }

            PublishingSDK_Unity_CheckIncentivizedAdAvailable(location);
        }

        /// <summary>
        /// Hides currently displayed banner.
        /// </summary>
        public void HideBanner()
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            PublishingSDK_Unity_HideBanner();
        }

        /// <summary>
        /// Pause the always active banner.
        /// </summary>
        public void Pause()
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            PublishingSDK_Unity_Pause();
        }

        /// <summary>
        /// Resume the always active banner.
        /// </summary>
        public void Resume()
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            PublishingSDK_Unity_Resume();
        }

        /// <summary>
        /// Must be called regularly from the Unity thread; queued native callbacks such as
        /// orientation changes only run here.
        /// </summary>
        public void Update()
        {
            Dispatcher.Update();
        }

        /// <summary>
        /// Returns false when closed, so the caller handles the back press itself.
        /// </summary>
        public bool OnBackPressed()
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return false;
            }

            return PublishingSDK_Unity_OnBackPressed();
        }

        public void SetGameLanguage(GameLanguage gameLanguage)
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            PublishingSDK_Unity_SetGameLanguage((int)gameLanguage);
        }

        public void SendPurchaseEvent(string contentID, PurchaseAction purchaseAction, float pricePaid, string currency)
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            if (string.IsNullOrEmpty(contentID))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid contentID");
                return;
            }

            if (string.IsNullOrEmpty(currency))
            {
                Listener.OnError(SDKErrorCode.INVALID_PARAMETERS, "Invalid currency");
                return;
            }

            PublishingSDK_Unity_SendPurchaseEvent(contentID, (int)purchaseAction, pricePaid, currency);
        }

        public void ShowMoreFreeGames()
        {
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            PublishingSDK_Unity_ShowMoreFreeGames();
        }

        /// <summary>
        /// Closes the SDK.
        /// </summary>
        public void Close()
        {
            // A second Close reports CLOSED_SDK; the native close runs at most once per instance.
            if (isClosed)
            {
                Listener.OnError(SDKErrorCode.CLOSED_SDK, string.Empty);
                return;
            }

            isClosed = true;

            PublishingSDK_Unity_Close();
        }

        #endregion

        /// <summary>
        /// Called from native code, possibly off the Unity thread, so the Screen work is queued for
        /// the Unity thread.
        /// </summary>
        [MonoPInvokeCallback(typeof(CB_GLAds_int))]
        private static void LockOrientation(int value)
        {
            Dispatcher.Enqueue(() => {
                // The helper is created lazily on the first lock, so the state it records for
                // restoring is the state at that moment.
                if (orientationHelper == null)
                {
                    orientationHelper = new PublishingSDKOrientationHelper();
                }
                // The native int is cast directly; a value outside 0..2 matches no case and
                // changes nothing.
                orientationHelper.LockOrientation((PublishingSDKOrientationHelper.Orientation)value);
            });
        }

        [MonoPInvokeCallback(typeof(CB_GLAds_void))]
        public static void RestoreOrientation()
        {
            // Nothing is restored if no lock was ever requested, since the helper does not exist
            // yet.
            Dispatcher.RunOnUnityThread(()=>
            {
                if (orientationHelper != null)
                {
                    orientationHelper.RestoreOrientation();
                }
            });
        }

        #region Native defined functions

        /// <summary>
        /// Delegate types for native callbacks; the int is an Orientation value.
        /// </summary>
        private delegate void CB_GLAds_int(int p0);

        [DllImport("PublishingSDK", EntryPoint = "GLAds_Unity_Set_Callback_LockOrientation")]
        private static extern void GLAds_Unity_Set_Callback_LockOrientation(CB_GLAds_int callback);

        private delegate void CB_GLAds_void();

        [DllImport("PublishingSDK", EntryPoint = "GLAds_Unity_Set_Callback_RestoreOrientation")]
        private static extern void GLAds_Unity_Set_Callback_RestoreOrientation(CB_GLAds_void callback);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_Init")]
        private static extern bool PublishingSDK_Unity_Init(string gameKey, string gameVersion, int gameLanguage, bool enableTestMode);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_ShowBanner")]
        private static extern void PublishingSDK_Unity_ShowBanner(string location, int xOffset, int yOffset, int align);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_ShowInterstitial")]
        private static extern void PublishingSDK_Unity_ShowInterstitial(string location);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_ShowIncentivizedAd")]
        private static extern void PublishingSDK_Unity_ShowIncentivizedAd(string location);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_CheckIncentivizedAdAvailable")]
        private static extern void PublishingSDK_Unity_CheckIncentivizedAdAvailable(string location);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_HideBanner")]
        private static extern void PublishingSDK_Unity_HideBanner();

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_Pause")]
        private static extern void PublishingSDK_Unity_Pause();

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_Resume")]
        private static extern void PublishingSDK_Unity_Resume();

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_OnBackPressed")]
        private static extern bool PublishingSDK_Unity_OnBackPressed();

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_SetGameLanguage")]
        private static extern void PublishingSDK_Unity_SetGameLanguage(int gameLanguage);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_SendPurchaseEvent")]
        private static extern void PublishingSDK_Unity_SendPurchaseEvent(string contentID, int purchaseAction, float pricePaid, string currency);

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_ShowMoreFreeGames")]
        private static extern void PublishingSDK_Unity_ShowMoreFreeGames();

        [DllImport("PublishingSDK", EntryPoint = "PublishingSDK_Unity_Close")]
        private static extern void PublishingSDK_Unity_Close();


        #endregion


        #region Members

        /// <summary>
        /// Tells whether the SDK is closed or not 
        /// </summary>
        private bool isClosed = false;

        private static PublishingSDKOrientationHelper orientationHelper;

        /// <summary>
        /// Delegates are kept in static fields so the garbage collector cannot reclaim them while
        /// native code still holds their pointers.
        /// </summary>
        private static CB_GLAds_int _lockOrientationCallback;
        private static CB_GLAds_void _restoreOrientationCallback;

        private static void RegisterCallbacks()
        {
            // The same delegate is reused on later calls, so re-registering never leaves native
            // code with a pointer to a collected delegate.
            if (_lockOrientationCallback == null) _lockOrientationCallback = LockOrientation;
            GLAds_Unity_Set_Callback_LockOrientation(_lockOrientationCallback);

            if (_restoreOrientationCallback == null) _restoreOrientationCallback = RestoreOrientation;
            GLAds_Unity_Set_Callback_RestoreOrientation(_restoreOrientationCallback);
        }
        #endregion
    }


}
