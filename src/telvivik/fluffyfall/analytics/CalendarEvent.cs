/*
 * Describes a calendar reward as an analytics custom event: reward type, gold won and whether the
 * reward was doubled, copied into a new dictionary each time Values is read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class CalendarEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Calendar"; } }
        const string REWARD = "Reward type";
        public string rewardType;
        const string GOLD = "Gold won";
        public int goldWon;
        const string DOUBLED = "Doubled";
        public bool doubled;
        
        public override Dictionary<string, object> Values
        {
            get
            {
        var dict = new Dictionary<string,object>();
                // rewardType may be null; a dictionary accepts null values, so an unset type is
                // still added under its key.
                dict.Add(REWARD, rewardType);
                dict.Add(GOLD, goldWon);
                dict.Add(DOUBLED, doubled);
                return dict;
            }
        }
    }
}
