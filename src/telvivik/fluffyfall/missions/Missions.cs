using System;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.missions
{
    /// <summary>
    /// The mission catalogue. Each mission's target grows with its iteration: objectives[i] is the
    /// target after i completions, and text is the translation key showing it.
    /// </summary>
    public class Missions : ScriptableObject
    {
        public List<Mission> missions;

        [Serializable]
        public class Mission
        {
            public string guid;
            public string text;
            public MissionType type;
            public MissionFrame frame;
            public List<float> objectives;
            /// <summary>
            /// Best score needed before the mission can be drawn.
            /// </summary>
            public int unlockScore;
        }

        public enum MissionType
        {
            DoPoints,
            DoDistance,
            DoRotation,
            CollideObstacleWithoutDiying,
            HitIce,
            GatherGold,
            TimeOnFire,
            BeOnFire,
            PerfectTubePass,
            AvoidObstacle,
            AvoidLaser,
            AvoidFire,
            AvoidSaw,
            AvoidLava,
            AvoidResistance
        }

        /// <summary>
        /// OneGame and InARow count within one game; MultiGame adds up across games.
        /// </summary>
        public enum MissionFrame
        {
            InARow,
            OneGame,
            MultiGame
        }
    }
}
