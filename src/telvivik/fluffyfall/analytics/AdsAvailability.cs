/*
 * Describes ad availability as an analytics custom event with two counters, availabilityOk and
 * availabilityKo, which the caller fills in before Values is read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class AdsAvailability : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Ad availability"; } }
        const string AVAILABILITY_OK = "Ad ok";
        const string AVAILABILITY_KO = "Ad ko";
        public int availabilityOk;
        public int availabilityKo;
        
        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                // Each read of Values builds a new dictionary, so later changes to the counters
                // show up only in later reads.
                dict.Add(AVAILABILITY_OK, availabilityOk);
                dict.Add(AVAILABILITY_KO, availabilityKo);
                return dict;
            }
        }
    }
}
