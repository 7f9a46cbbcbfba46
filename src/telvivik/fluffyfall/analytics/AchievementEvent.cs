/*
 * Describes an achievement as an analytics custom event. The same constant is both the event key
 * and the only value name, and Values wraps the achievement string in a new dictionary on every
 * read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class AchievementEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return ACHIEVEMENT; } }
        const string ACHIEVEMENT = "Achievement";
        public string achievement;
        
        public override Dictionary<string, object> Values
        {
            get {
                var dict = new Dictionary<string, object>();
                dict.Add(ACHIEVEMENT, achievement);
                return dict;
            }
        }
    }
}
