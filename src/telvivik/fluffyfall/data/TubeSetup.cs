using System;
using System.Collections.Generic;
using telvivik.fluffyfall.game;
using UnityEngine;

namespace telvivik.fluffyfall.data
{
    /// <summary>
    /// One tube of a GameplaySetup: its prefab, its category, the categories that may not follow
    /// it, and how likely it is to be picked as the score grows.
    /// </summary>
    [Serializable]
    public class TubeSetup
    {
        public Tube tubeTemplate;
        public string category;
        public List<string> categoryIncompatibility = new List<string>();
        public AnimationCurve probability;

        /// <summary>
        /// The pick weight at this score; 0 leaves the tube out.
        /// </summary>
        public float GetProbability(float score)
        {
            return probability.Evaluate(score);
        }
    }
}
