// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB: Init, IsInitialized, ActivateApp):
// no network; Init marks the SDK initialized and calls back inside the call.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
        }
    }
}
