// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): CrossPlatformValidator
// accepts only a receipt the stand-in store issued for a purchase a test paid (TestStore.PayNext); any
// other receipt throws IAPSecurityException. The obfuscated key classes GooglePlayTangle and AppleTangle
// hold no keys.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt { }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }

    public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!TestStore.IsValid(unityIAPReceipt)) throw new IAPSecurityException("Receipt not issued by the store for a paid purchase");
            return new IPurchaseReceipt[] { new Receipt() };
        }

        class Receipt : IPurchaseReceipt { }
    }
}
