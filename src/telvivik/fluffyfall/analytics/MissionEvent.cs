/*
 * Describes a mission outcome as an analytics custom event: mission type, frame, numeric objective
 * and a completed flag, copied into a new dictionary whenever Values is read.
 */
namespace telvivik.fluffyfall.analytics
{
    using quarefen.services.analytics;
    using System.Collections.Generic;

    public class MissionEvent : AnalyticsCustomEvent
    {
        public override string EventKey { get { return "Mission"; } }
        const string MISSION_TYPE = "Mission type";
        public string missionType;
        const string MISSION_FRAME = "Mission frame";
        public string missionFrame;
        const string MISSION_OBJECTIVE = "Mission objective";
        public int missionObjective;
        const string COMPLETE = "Completed or skipped";
        /// <summary>
        /// One boolean is reported under a name that covers both outcomes, so only its true or
        /// false value tells them apart.
        /// </summary>
        public bool completed;
        
        public override Dictionary<string, object> Values
        {
            get
            {
                var dict = new Dictionary<string, object>();
                dict.Add(MISSION_TYPE, missionType);
                dict.Add(MISSION_FRAME, missionFrame);
                dict.Add(MISSION_OBJECTIVE, missionObjective);
                dict.Add(COMPLETE, completed);
                return dict;
            }
        }
    }
}
