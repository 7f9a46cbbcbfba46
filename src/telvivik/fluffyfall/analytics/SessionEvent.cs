/*
 * Summarises one play session as an analytics custom event: session time, games played, gold won,
 * spent and remaining, new fluffies and shinys, gatcha launches, missions completed and ads
 * watched. The fields are plain values that other code sets before reading. Values copies all ten
 * into a new dictionary each time, so it reflects their state at that moment.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class SessionEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Session"; } }

        const string TIME = "Session time";
        /// <summary>
        /// time is a float and is boxed as one, unlike the int counters below.
        /// </summary>
        public float time;
        const string GAMES = "Number of games played";
        public int gamesCount;
        const string GOLD_WON = "Gold won";
        public int goldWon;
        const string GOLD_SPENT = "Gold spent";
        /// <summary>
        /// The three gold figures are passed through exactly as assigned; nothing here relates won,
        /// spent and remaining to each other.
        /// </summary>
        public int goldSpent;
        const string GOLD_REMAINING = "Gold remaining";
        public int goldRemaining;
        const string NEW_FLUFFIES = "New fluffies won";
        public int newFluffiesCount;
        const string NEW_SHINYS = "New shinys won";
        public int newShinysCount;
        const string GATCHA = "Gatcha launched";
        public int gatchaCount;
        const string MISSIONS = "Missions completed";
        public int missionsCount;
        const string ADS = "Ads Watched";
        public int adsCount;
        
        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(TIME, time);
                dict.Add(GAMES, gamesCount);
                dict.Add(GOLD_WON, goldWon);
                dict.Add(GOLD_SPENT, goldSpent);
                dict.Add(GOLD_REMAINING, goldRemaining);
                dict.Add(NEW_FLUFFIES, newFluffiesCount);
                dict.Add(NEW_SHINYS, newShinysCount);
                dict.Add(GATCHA, gatchaCount);
                dict.Add(MISSIONS, missionsCount);
                dict.Add(ADS, adsCount);
                return dict;
            }
        }
    }
}
