using System;

namespace telvivik.fluffyfall
{
    /// <summary>
    /// How many times the mission with this id has been rewarded; it picks the mission's target.
    /// </summary>
    [Serializable]
    public class MissionIteration
    {
        public string id;
        public int iteration;
    }
}
