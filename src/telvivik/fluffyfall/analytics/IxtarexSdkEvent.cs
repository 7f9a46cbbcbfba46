/*
 * Reports whether an SDK initialisation succeeded as an analytics custom event with a single
 * boolean value, rebuilt into a new dictionary on each read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class IxtarexSdkEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Ixtarex Sdk"; } }
        const string SDK_INIT = "Sdk init";
        public bool success;

        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(SDK_INIT, success);
                return dict;
            }
        }
    }
}
