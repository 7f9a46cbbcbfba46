using System;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.achievements
{
    /// <summary>
    /// The achievement catalogue. An objective's progress is shared by its steps; each step is one
    /// achievement on the game service, earned when the progress passes its objective.
    /// </summary>
    public class Achievements : ScriptableObject
    {
        public List<AchievementObjective> objectives;

        [Serializable]
        public class AchievementObjective
        {
            public string name;
            public string id;
            public ObjectiveType objective;
            public List<AchievementStep> steps;
        }

        [Serializable]
        public class AchievementStep
        {
            public string name;
            /// <summary>
            /// The achievement's id on the game service.
            /// </summary>
            public string achievementId;
            public float objective;
            /// <summary>
            /// Reported only once earned, never as partial progress.
            /// </summary>
            public bool oneShot;
        }

        public enum ObjectiveType
        {
            BestScore,
            CollectFluffies,
            CompleteMissions,
            Deaths,
            GatherGoldOneGame,
            HitIce,
            ObstaclesWithoutDiying,
            PointWithoutHittingObstacles,
            ScorePoints,
            WinGold
        }
    }
}
