/*
 * Describes a cards reward as an analytics custom event with a single value, the gold won, boxed
 * into a new dictionary on each read of Values.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class CardsEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Cards"; } }
        const string GOLD = "Gold won";
        public int goldWon;
        
        public override Dictionary<string, object> Values
        {
            get
            {
                var dict = new Dictionary<string, object>();
                dict.Add(GOLD, goldWon);
                return dict;
            }
        }
    }
}
