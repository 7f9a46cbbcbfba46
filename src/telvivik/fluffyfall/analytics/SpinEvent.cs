/*
 * Describes a spin reward as an analytics custom event with the same three values as
 * CalendarEvent: reward type, gold won and whether the reward was doubled, placed into a new
 * dictionary on each read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class SpinEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Spin"; } }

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
                var dict = new Dictionary<string, object>();
                dict.Add(REWARD, rewardType);
                dict.Add(GOLD, goldWon);
                dict.Add(DOUBLED, doubled);
                return dict;
            }
        }
    }
}
