using System;

namespace telvivik.fluffyfall
{
    /// <summary>
    /// The current mission's saved state. A class: the missions manager keeps and changes the
    /// instance the save hands it.
    /// </summary>
    [Serializable]
    public class MissionSave
    {
        public string id;
        public bool active;
        public bool complete;
        public bool rewarded;
        public float progress;
        /// <summary>
        /// DateTime.ToBinary of the UTC time the last mission was rewarded.
        /// </summary>
        public long lastRewardTime;
    }
}
