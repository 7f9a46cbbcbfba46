using System;

namespace telvivik.fluffyfall
{
    /// <summary>
    /// The state of one timed reward in a save: how many times it was used (an index into its
    /// delays) and when last, as DateTime.ToBinary. Reward changes the instance it is given.
    /// </summary>
    [Serializable]
    public class RewardSave
    {
        public string rewardId;
        public int iteration;
        public long lastDateBinary;
    }
}
