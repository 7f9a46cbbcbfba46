/*
 * Bridges callbacks from the native PublishingSDK library to one managed IPublishingListener.
 * RegisterCallbacks creates one delegate per event, keeps it in a static field and hands it to the
 * matching native setter. Each static handler only enqueues a closure on Dispatcher, so the
 * listener is invoked later, when Dispatcher.Update drains the queue. SetListener swaps the
 * target, and a closure that runs while no listener is set drops its event. Integer arguments are
 * cast to the SDK enums by numeric value, with no range check.
 */
using AOT;
using System.Runtime.InteropServices;

namespace PublishingSDK
{
    class Listener
    {
        /// <summary>
        /// Each name ends with its parameter types in order. The ints carry enum values that the
        /// handlers cast on the managed side.
        /// </summary>
        delegate void PublishingSDK_Unity_Callback_void();
        delegate void PublishingSDK_Unity_Callback_string(string p0);
        delegate void PublishingSDK_Unity_Callback_int(int p0);
        delegate void PublishingSDK_Unity_Callback_string_int(string p0, int p1);
        delegate void PublishingSDK_Unity_Callback_string_int_int(string p0, int p1, int p2);
        delegate void PublishingSDK_Unity_Callback_int_string(int p0, string p1);

        /// <summary>
        /// Each setter passes one delegate to the native library. RegisterCallbacks calls all ten
        /// setters.
        /// </summary>
        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_SDKReady(PublishingSDK_Unity_Callback_void callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_AdWillDisplay(PublishingSDK_Unity_Callback_string_int callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_AdWillNotDisplay(PublishingSDK_Unity_Callback_string_int_int callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_AdWasClosed(PublishingSDK_Unity_Callback_string_int callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_AdReward(PublishingSDK_Unity_Callback_string callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_BannerWillExpand(PublishingSDK_Unity_Callback_void callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_BannerWasMinimized(PublishingSDK_Unity_Callback_void callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_ReceivedAdAvailableStatus(PublishingSDK_Unity_Callback_string_int callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_MoreFreeGamesStatusChanged(PublishingSDK_Unity_Callback_int callback);

        [DllImport("PublishingSDK")]
        static extern void PublishingSDK_Unity_Set_Callback_OnError(PublishingSDK_Unity_Callback_int_string callback);

        /// <summary>
        /// This field is read inside the queued closures when they run, not when they are enqueued.
        /// A listener set or cleared before Dispatcher.Update therefore applies to events already
        /// waiting in the queue.
        /// </summary>
        private static IPublishingListener s_listener;

        /// <summary>
        /// This may run on whatever thread the native library calls from, so it only queues work.
        /// The null check on the listener happens later, when the closure runs.
        /// </summary>
        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_void))]
        private static void SDKReady()
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.SDKReady();
            });
        }

        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_string_int))]
        private static void AdWillDisplay(string location, int adType)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.AdWillDisplay(location, (AdType)adType);
            });
        }

        /// <summary>
        /// Arguments arrive as location, reason, adType, matching the string_int_int delegate. They
        /// are cast to AdNotDisplayReason and AdType in that order.
        /// </summary>
        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_string_int_int))]
        private static void AdWillNotDisplay(string location, int reason, int adType)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.AdWillNotDisplay(location, (AdNotDisplayReason)reason, (AdType)adType);
            });
        }


        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_string_int))]
        private static void AdWasClosed(string location, int adType)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.AdWasClosed(location, (AdType)adType);
            });
        }

        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_string))]
        private static void AdReward(string location)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.AdReward(location);
            });
        }

        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_void))]
        private static void BannerWillExpand()
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.BannerWillExpand();
            });
        }

        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_void))]
        private static void BannerWasMinimized()
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.BannerWasMinimized();
            });
        }

        /// <summary>
        /// The native int status becomes AdAvailableStatus by numeric value, with no check that it
        /// names a defined member.
        /// </summary>
        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_string_int))]
        private static void ReceivedAdAvailableStatus(string location, int status)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.ReceivedAdAvailableStatus(location, (AdAvailableStatus)status);
            });
        }

        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_int))]
        private static void MoreFreeGamesStatusChanged(int status)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.MoreFreeGamesStatusChanged((MoreFreeGamesStatus)status);
            });
        }

        /// <summary>
        /// This is internal, so managed code can report errors through the same queued path. The
        /// SDKErrorCode overload below forwards here.
        /// </summary>
        [MonoPInvokeCallback(typeof(PublishingSDK_Unity_Callback_int_string))]
        internal static void OnError(int errorCode, string errorMessage)
        {
            Dispatcher.Enqueue(() =>
            {
                if (s_listener == null)
                {
                    return;
                }

                s_listener.OnError((SDKErrorCode)errorCode, errorMessage);
            });
        }

        /// <summary>
        /// The int cast is what selects the callback overload. Without it, overload resolution
        /// would pick this SDKErrorCode method again and it would call itself.
        /// </summary>
        internal static void OnError(SDKErrorCode errorCode, string errorMessage) { OnError((int)errorCode, errorMessage); }

        /// <summary>
        /// These static references keep each marshaled delegate reachable while native code holds
        /// its function pointer. A delegate that was only passed to the setter could be garbage
        /// collected and leave that pointer dangling.
        /// </summary>
        static PublishingSDK_Unity_Callback_void sSDKReady;

        static PublishingSDK_Unity_Callback_string_int sAdWillDisplay;

        static PublishingSDK_Unity_Callback_string_int_int sAdWillNotDisplay;

        static PublishingSDK_Unity_Callback_string_int sAdWasClosed;

        static PublishingSDK_Unity_Callback_string sAdReward;

        static PublishingSDK_Unity_Callback_void sBannerWillExpand;

        static PublishingSDK_Unity_Callback_void sBannerWasMinimized;

        static PublishingSDK_Unity_Callback_string_int sReceivedAdAvailableStatus;

        static PublishingSDK_Unity_Callback_int sMoreFreeGamesStatusChanged;

        static PublishingSDK_Unity_Callback_int_string sOnError;

        /// <summary>
        /// This can be called repeatedly. Each delegate is created only on the first call and
        /// reused afterwards, and every call passes all ten delegates to the native setters again.
        /// </summary>
        internal static void RegisterCallbacks()
        {
            if (sSDKReady == null)
            {
                sSDKReady = new PublishingSDK_Unity_Callback_void(SDKReady);
            }

            PublishingSDK_Unity_Set_Callback_SDKReady(sSDKReady);

            if (sAdWillDisplay == null)
            {
                sAdWillDisplay = new PublishingSDK_Unity_Callback_string_int(AdWillDisplay);
            }

            PublishingSDK_Unity_Set_Callback_AdWillDisplay(sAdWillDisplay);

            if (sAdWillNotDisplay == null)
            {
                sAdWillNotDisplay = new PublishingSDK_Unity_Callback_string_int_int(AdWillNotDisplay);
            }

            PublishingSDK_Unity_Set_Callback_AdWillNotDisplay(sAdWillNotDisplay);

            if (sAdWasClosed == null)
            {
                sAdWasClosed = new PublishingSDK_Unity_Callback_string_int(AdWasClosed);
            }

            PublishingSDK_Unity_Set_Callback_AdWasClosed(sAdWasClosed);

            if (sAdReward == null)
            {
                sAdReward = new PublishingSDK_Unity_Callback_string(AdReward);
            }

            PublishingSDK_Unity_Set_Callback_AdReward(sAdReward);

            if (sBannerWillExpand == null)
            {
                sBannerWillExpand = new PublishingSDK_Unity_Callback_void(BannerWillExpand);
            }

            PublishingSDK_Unity_Set_Callback_BannerWillExpand(sBannerWillExpand);

            if (sBannerWasMinimized == null)
            {
                sBannerWasMinimized = new PublishingSDK_Unity_Callback_void(BannerWasMinimized);
            }

            PublishingSDK_Unity_Set_Callback_BannerWasMinimized(sBannerWasMinimized);

            if (sReceivedAdAvailableStatus == null)
            {
                sReceivedAdAvailableStatus = new PublishingSDK_Unity_Callback_string_int(ReceivedAdAvailableStatus);
            }

            PublishingSDK_Unity_Set_Callback_ReceivedAdAvailableStatus(sReceivedAdAvailableStatus);

            if (sMoreFreeGamesStatusChanged == null)
            {
                sMoreFreeGamesStatusChanged = new PublishingSDK_Unity_Callback_int(MoreFreeGamesStatusChanged);
            }

            PublishingSDK_Unity_Set_Callback_MoreFreeGamesStatusChanged(sMoreFreeGamesStatusChanged);

            if (sOnError == null)
            {
                // Because the delegate type takes (int, string), this binds to the int overload of
                // OnError rather than the SDKErrorCode one.
                sOnError = new PublishingSDK_Unity_Callback_int_string(OnError);
            }

            PublishingSDK_Unity_Set_Callback_OnError(sOnError);
        }

        /// <summary>
        /// There is a single listener slot. Passing null makes every queued or later event be
        /// dropped when its closure runs.
        /// </summary>
        internal static void SetListener(IPublishingListener listener)
        {
            s_listener = listener;
        }
    }
}
