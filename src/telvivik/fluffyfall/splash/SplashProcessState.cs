namespace telvivik.fluffyfall.splash
{
    /// <summary>
    /// The splash steps, one per State_EnterState handler of SplashProcessNoCloud.
    /// </summary>
    public enum SplashProcessState
    {
        InitData,
        InitRemoteSettings,
        LegalStep,
        InitAds,
        InitFB,
        Authentication,
        LoadSave,
        InitIAP,
        Over
    }
}
