/*
 * Describes one game as an analytics custom event: time played, score, how the player died, which
 * fluffy was played, and gold collected versus gold popped. Values copies these six fields into a
 * new dictionary on each read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class GameEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Game"; } }
        const string TIME = "Time";
        public float gameTime;
        const string SCORE = "Score";
        public int score;
        const string DEATH = "Death type";
        public string deathType;
        const string FLUFFY = "Fluffy";
        public string fluffyPlayed;
        const string GOLD = "Gold collected";
        public int goldCollected;
        const string GOLD_POPPED = "Gold popped";
        public int goldPopped;
        
        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                // gameTime is a float and the rest are ints or strings; each is boxed as object,
                // and unset strings are kept as null values.
                dict.Add(TIME, gameTime);
                dict.Add(SCORE, score);
                dict.Add(DEATH, deathType);
                dict.Add(FLUFFY, fluffyPlayed);
                dict.Add(GOLD, goldCollected);
                dict.Add(GOLD_POPPED, goldPopped);
                return dict;
            }
        }
    }
}
