namespace PublishingSDK
{
    /// <summary>
    /// Receives the SDK's events; Listener calls these on the Unity main thread through Dispatcher.
    /// </summary>
    public interface IPublishingListener
    {
        void SDKReady();

        void AdWillDisplay(string location, AdType adType);

        void AdWillNotDisplay(string location, AdNotDisplayReason reason, AdType adType);

        void AdWasClosed(string location, AdType adType);

        void AdReward(string location);

        void BannerWillExpand();

        void BannerWasMinimized();

        void ReceivedAdAvailableStatus(string location, AdAvailableStatus status);

        void MoreFreeGamesStatusChanged(MoreFreeGamesStatus status);

        void OnError(SDKErrorCode errorCode, string errorMessage);
    }
}
