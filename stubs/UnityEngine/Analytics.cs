// Stand-in for Unity's UnityEngine.Analytics (Analytics.CustomEvent, Analytics.Transaction,
// AnalyticsResult): nothing leaves the process; each event and transaction is logged with Debug.Log
// and answered Ok.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok is defined here, unlike Unity's AnalyticsResult, which also has failure values such
    /// as NotInitialized and AnalyticsDisabled.
    /// </summary>
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Record(customEventName, eventData);
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature, bool usingIAPService)
        {
            return Record("Transaction", new Dictionary<string, object> {
                { "productId", productId }, { "amount", amount }, { "currency", currency },
                { "receiptPurchaseData", receiptPurchaseData }, { "signature", signature }, { "usingIAPService", usingIAPService } });
        }

        static AnalyticsResult Record(string name, IDictionary<string, object> data)
        {
            Debug.Log("Analytics: " + name + (data == null ? "" : " " + string.Join(", ", data)));
            return AnalyticsResult.Ok;
        }
    }
}
