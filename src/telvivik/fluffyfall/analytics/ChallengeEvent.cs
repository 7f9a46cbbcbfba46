/*
 * Collects counters about one challenge and exposes them as an analytics custom event. Its public
 * fields are plain counters that other code increments, as Challenge.SetChallengeStarted does for
 * triesCount and firstStepTriesCount. Values copies the current counts into a new dictionary each
 * time it is read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class ChallengeEvent : AnalyticsCustomEvent
    {
        const string CHALLENGE_NAME = "Name";
        const string NUMBER_OF_BUTTON_SHOW = "Button display";
        const string NUMBER_OF_TRIES = "tries count";
        const string NUMBER_OF_TRIES_FIRST_STEP = "first step tries count";
        const string NUMBER_OF_ADS = "ads count";
        const string NUMBER_OF_SUCCESS = "success count";
        
        public string challengeName;
        public int buttonShows;
        public int triesCount;
        public int firstStepTriesCount;
        public int adsCount;
        public int successCount;
        
        public override string EventKey { get { return "Challenge"; } }

        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(CHALLENGE_NAME, challengeName);
                dict.Add(NUMBER_OF_BUTTON_SHOW, buttonShows);
                // All six value names are distinct constants, which Dictionary.Add needs, since it
                // throws on a repeated key.
                dict.Add(NUMBER_OF_TRIES_FIRST_STEP, firstStepTriesCount);
                dict.Add(NUMBER_OF_TRIES, triesCount);
                dict.Add(NUMBER_OF_ADS, adsCount);
                dict.Add(NUMBER_OF_SUCCESS, successCount);
                return dict;
            }
        }
    }
}
