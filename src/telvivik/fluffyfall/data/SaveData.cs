/*
 * Serializable records for achievement progress. They hold per-objective progress with each step's
 * completed and commited flags, plus a global list of recorded death types.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using telvivik.fluffyfall.missions;

namespace telvivik.fluffyfall.data
{
    [Serializable]
    public class GlobalAchievementsObjectiveSave
    {
        public List<MissionsAndAchievementsManager.DeathType> deaths = new List<MissionsAndAchievementsManager.DeathType>();
    }
    
    [Serializable]
    public class AchievementObjectiveSave
    {
        public string name;
        /// <summary>
        /// Lookups match objectives on this id, not on name.
        /// </summary>
        public string id;
        public float progress;
        public List<StepSave> steps;
    }

    [Serializable]
    public class StepSave
    {
        public string name; 
        /// <summary>
        /// Matched against a step's achievementId when missing steps are filled in.
        /// </summary>
        public string id;
        public bool completed;
        public bool commited;
    }
}
