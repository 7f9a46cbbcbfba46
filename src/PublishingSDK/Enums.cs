namespace PublishingSDK
{
    /// <summary>
    /// Values cross to and from the native library as ints, in this order.
    /// </summary>
    public enum GameLanguage
    {
        ENGLISH,
        FRENCH,
        GERMAN,
        INDONESIAN,
        ITALIAN,
        JAPANESE,
        KOREAN,
        PORTUGUESE,
        RUSSIAN,
        SPANISH,
        THAI,
        TURKISH,
        CHINESE_SIMPLIFIED,
        CHINESE_TRADITIONAL
    }

    public enum SDKErrorCode
    {
        INVALID_PARAMETERS,
        ERROR_LOADING_NATIVE_LIBRARY,
        CLOSED_SDK
    }

    public enum AdAlign
    {
        TOP,
        BOTTOM
    }

    public enum PurchaseAction
    {
        NEW_PURCHASE,
        RESTORE
    }

    public enum AdType
    {
        INTERSTITIAL,
        INCENTIVIZED
    }

    /// <summary>
    /// Only logged by the game; no value is named.
    /// </summary>
    public enum AdNotDisplayReason
    {
    }

    public enum AdAvailableStatus
    {
        NOT_AVAILABLE,
        AVAILABLE
    }

    /// <summary>
    /// Numbered as AdsAgency.MoreGamesStatus, which the game casts it to.
    /// </summary>
    public enum MoreFreeGamesStatus
    {
        NOT_AVAILABLE = 0,
        AVAILABLE,
        AVAILABLE_WITH_NEW_GAMES
    }
}
