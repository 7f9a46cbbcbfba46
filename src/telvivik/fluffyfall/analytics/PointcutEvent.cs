/*
 * Describes a pointcut as an analytics custom event: the pointcut string, whether it was triggered
 * and whether its video was skipped. The POINTCUT constant serves both as the event key and as the
 * value name for the pointcut field.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class PointcutEvent : AnalyticsCustomEvent
    {
        const string POINTCUT = "Pointcut";
        const string TRIGGERED = "Triggered";
        const string SKIPPED = "Video skipped";
        
        public string pointcut;
        public bool triggered;
        public bool skipped;
        public override string EventKey { get { return POINTCUT; } }

        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(POINTCUT, pointcut);
                dict.Add(TRIGGERED, triggered);
                dict.Add(SKIPPED, skipped);
                return dict;
            }
        }
    }
}
