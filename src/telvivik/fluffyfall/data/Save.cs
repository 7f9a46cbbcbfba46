/*
 * Holds a game save as a Unity asset. The one serialized field wraps a Content object whose public
 * fields carry the save version, user id, current skin, best score, gold, gatchaTurns, achievement
 * and mission progress, owned skins, rewards, play time, and the reward-calendar date and index.
 */
using System;
using System.Collections.Generic;
using quarefen.tools.editortools;
using UnityEngine;

namespace telvivik.fluffyfall.data
{
    [CreateAssetMenu(menuName = "Data/Game save")]
    public class Save : ScriptableObject
    {
        [SerializeField]
        Content content;

        [Serializable]
        public class Content
        {
            /// <summary>
            /// Shown in the inspector but not editable there.
            /// </summary>
            [NotEditable]
            public int version;

            [Header("User")]
            [GUID]
            public string userID;

            [Header("Skin")]
            public string currentSkinId;

            [Header("Scoring")]
            public int bestScore;

            [Header("Money")]
            public int gold;

            [Header("GatchaRuns")]
            public int gatchaTurns;

            [Header("Achievements Conditions Progress")]
            public List<AchievementObjectiveSave> achievementObjectivesSaves;

            public GlobalAchievementsObjectiveSave globalAchievementsObjectivesSave;

            [Header("Mission")]
            public MissionSave mission;

            [Header("Rate up day Popup")]
            public bool rateUpDayPopupDisplayed;

            public List<SkinSave> skins = new List<SkinSave>();

            [Header("Rewards")]
            public List<RewardSave> rewards = new List<RewardSave>();

            [NonSerialized]
            [Header("Playtime")]
            public DateTime startPlayDate = DateTime.Now;

            public TimeSpan totalPlayTime = new TimeSpan(0L);

            public List<MissionIteration> missionsIteration = new List<MissionIteration>();

            /// <summary>
            /// Defaults to one day before the Content was built, in UTC.
            /// </summary>
            [Header("Reward calendar")]
            public DateTime lastClaimDate = DateTime.UtcNow.AddDays(-1.0);

            /// <summary>
            /// -1 stands before the first calendar index.
            /// </summary>
            public int lastRewardIndex = -1;
        }
    }
}
