/*
 * Holds the native library name as an internal constant string.
 */
namespace PublishingSDK {
    internal class Utils
    {
        internal const string dllname = "PublishingSDK";


    }
}
