using System;

namespace telvivik.fluffyfall
{
    /// <summary>
    /// How many times the mission with this id has been rewarded; it picks the mission's target. A value:
    /// the save hands out copies and takes them back with SetIteration.
    /// </summary>
    [Serializable]
    public struct MissionIteration
    {
        public string id;
        public int iteration;
    }
}
