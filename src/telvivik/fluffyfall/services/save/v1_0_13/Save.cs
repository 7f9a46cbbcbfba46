/*
 * Wraps the game save content behind the calls the rest of the game uses to read and change it.
 * These cover gold, gatchaTurns, games played, skins, achievements, rewards, missions, the reward
 * calendar, challenges, the no-ads flag and bundle timing. Several mutators first update analytics
 * session counters or notify the missions and achievements manager, then change the content.
 * Get-or-create lookups for objectives, reward saves and challenge saves add the new entry to
 * content, but GetIteration does not, so SetIteration must store it. Dates are kept as long
 * values, written with ToBinary or as raw ticks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using quarefen.core;
using quarefen.services.analytics;
using quarefen.tools.editortools;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.services.save.v1_0_13
{
    [CreateAssetMenu(menuName = "Data/Game save")]
    public class Save : ScriptableObject
    {
        /// <summary>
        /// SaveService swaps this object through SetContent after a load and reads it through
        /// GetContent for writing.
        /// </summary>
        [SerializeField]
        Content content;

        #region Encapsulation

        internal Content GetContent()
        {
            return content;
        }

        /// <summary>
        /// Counts write attempts: SaveService raises it by one before each SaveGame write.
        /// </summary>
        internal void UpdateContentVersion()
        {
            content.version++;
        }

        /// <summary>
        /// Keeps the given object itself, so later changes through this Save change that same
        /// object.
        /// </summary>
        internal void SetContent(Content content)
        {
            this.content = content;
        }

        public int BestScore
        {
            get { return content.bestScore; }
            set { content.bestScore = value; }
        }

        /// <summary>
        /// Read-only; changes go through AddGold and RemoveGold, which also update analytics.
        /// </summary>
        public int Gold
        {
            get { return content.gold; }
        }

        public int GatchaRolls
        {
            get { return content.gatchaTurns; }
        }

        public int GamesCount
        {
            get { return content.gamesCount; }
        }

        public void AddGamePlayed()
        {
            content.gamesCount++;
        }

        /// <summary>
        /// Analytics and the manager are updated before gold itself, so a throw from either leaves
        /// gold unchanged.
        /// </summary>
        public void AddGold(int amount)
        {
            (Services.GetService<AnalyticsService>()
                    .SessionEvent as SessionEvent)
                .goldWon += amount;
            MissionsAndAchievementsManager.Instance.OnWinGold(amount);
            content.gold += amount;
        }

        public void AddOneGold()
        {
            AddGold(1);
        }

        /// <summary>
        /// There is no balance check here; callers use CanSpend first. Otherwise gold 5 with
        /// RemoveGold(8) leaves -3.
        /// </summary>
        public void RemoveGold(int amount)
        {
            (Services.GetService<AnalyticsService>()
                    .SessionEvent as SessionEvent)
                .goldSpent += amount;
            content.gold -= amount;
        }

        public void RollGatcha()
        {
            (Services.GetService<AnalyticsService>()
                    .SessionEvent as SessionEvent)
                .gatchaCount++;
            content.gatchaTurns++;
        }

        /// <summary>
        /// Adds the time since the last mark, then moves the mark to now, so repeated calls never
        /// count the same span twice. For example, a mark at 10:00 and a call at 10:05 add 5
        /// minutes; a call at 10:07 then adds 2 more.
        /// </summary>
        public void UpdatePlayTime()
        {
            content.totalPlayTime += DateTime.Now - content.startPlayDate;
            content.startPlayDate = DateTime.Now;
        }

        #endregion

        /// <summary>
        /// Replaces this save with a copy of another. With keepIAP, skins this save owns through
        /// purchases replace the source's entries for them in the copied list, so a reset keeps paid
        /// skins once each.
        /// </summary>
        public void CopyContent(Save save, bool keepIAP)
        {
            // A new list, so adding or removing skins here leaves the source's list as it was.
            List<SkinSave> skinsToSave = new List<SkinSave>(save.content.skins);
            // Rewards, achievements and mission are taken from a copy made the way the save file is
            // written, so progress made on this save never changes the source, such as the default
            // save that a reset copies again.
            Content copy = JsonUtility.FromJson<Content>(JsonUtility.ToJson(save.content));

            if (keepIAP)
            {
                foreach (var skinSave in content.skins)
                {
                    if (skinSave.isOwnedByIAP)
                    {
                        // Removes every source entry for that skin id before appending this save's
                        // own entry, so the result holds one entry per purchased skin.
                        skinsToSave.RemoveAll(s => s.skinId == skinSave.skinId);
                        skinsToSave.Add(skinSave);
                    }
                }
            }
            
            // Fields not named here take the Content constructor defaults. gamesCount becomes 0,
            // missionsIteration and challengeSaves become empty, lastBundleShow becomes
            // DateTime.MinValue ticks, hasNoAdsAbility becomes false, and the challenge date and
            // lives become 0.
            content = new Content
            {
                version = save.content.version,
                bestScore = save.content.bestScore,
                currentSkinId = save.content.currentSkinId,
                gold = save.content.gold,
                gatchaTurns = save.content.gatchaTurns,
                startPlayDate = save.content.startPlayDate,
                totalPlayTime = save.content.totalPlayTime,
                rewards = copy.rewards,
                userID = save.content.userID,
                achievementObjectivesSaves = copy.achievementObjectivesSaves,
                globalAchievementsObjectivesSave = copy.globalAchievementsObjectivesSave,
                mission = copy.mission,
                lastClaimDate = save.content.lastClaimDate,
                lastRewardIndex = save.content.lastRewardIndex,
                rateUpDayPopupDisplayed = save.content.rateUpDayPopupDisplayed
            };
            content.skins = skinsToSave;
        }

        public bool CanSpend(int goldValue)
        {
            // Equal amounts pass: gold 10 can spend 10.
            return content.gold >= goldValue;
        }

        public bool HasSkinAttribute(Attribute attribute)
        {
            // Each owned skin is looked up in DataManager; with no owned skins the result is
            // false.
            return content.skins.Any(
                sk => DataManager.Instance.Skins.GetSkin(sk.skinId).attributes.Any(
                    a => a == attribute));
        }

        public GlobalAchievementsObjectiveSave GlobalAchievementsObjectivesSave => content.globalAchievementsObjectivesSave;

        /// <summary>
        /// Finds the objective's save by id and creates one with progress 0 if there is none. It
        /// then adds an uncompleted, uncommited step for each objective step whose achievementId is
        /// missing. Steps added to an objective later thus appear in older saves, and steps already
        /// saved are never removed.
        /// </summary>
        public AchievementObjectiveSave GetAchievementObjectiveSave(Achievements.AchievementObjective objective)
        {
            var save = content.achievementObjectivesSaves.Find(ach => ach.id == objective.id);
            if (save == null)
            {
                save = new AchievementObjectiveSave
                {
                    name = objective.name,
                    id = objective.id,
                    progress = 0.0f,
                    steps = new List<StepSave>(),
                };
                content.achievementObjectivesSaves.Add(save);
            }

            foreach (var step in objective.steps)
            {
                if (!save.steps.Any(so => so.id == step.achievementId))
                {
                    save.steps.Add(new StepSave
                    {
                        name = step.name,
                        id = step.achievementId,
                        commited = false,
                        completed = false,
                    });
                }
            }

            return save;
        }

        public Skin Skin
        {
            get
            {
                // The fallback to the first skin in DataManager applies when currentSkinId matches
                // no skin there. It is not written back to currentSkinId.
                Skin skin = DataManager.Instance.Skins.skins.Find(s => s.guid == content.currentSkinId);
                if (skin == null)
                {
                    skin = DataManager.Instance.Skins.skins[0];
                }

                return skin;
            }
            set { content.currentSkinId = value.guid; }
        }

        public bool HasNewFluffies => content.skins.Any(s => s.isNew);

        public bool IsOwned(Skin skin)
        {
            return content.skins.Any(s => s.skinId == skin.guid);
        }

        public bool IsNew(Skin skin)
        {
            // Ownership is checked first, so Find always has an entry to return.
            if (IsOwned(skin))
            {
                return content.skins.Find(s => s.skinId == skin.guid).isNew;
            }

            return false;
        }

        public bool IsShiny(Skin skin)
        {
            if (IsOwned(skin))
            {
                return content.skins.Find(s => s.skinId == skin.guid).isShiny;
            }

            return false;
        }

        public void SetCurrentSkin(string guid)
        {
            content.currentSkinId = guid;
        }

        public void RemoveSKin(Skin skin)
        {
            // Removes every entry with that guid; currentSkinId is left as it is.
            content.skins.RemoveAll(s => s.skinId==skin.guid);
            MissionsAndAchievementsManager.Instance.OnRemoveSkin();
        }

        public void RemoveSkinShinyness(Skin skin)
        {
            // Only an owned, shiny skin is changed; isNew and isOwnedByIAP carry over into the
            // replacement entry.
            if (IsShiny(skin))
            {
                int index = content.skins.FindIndex(s => s.skinId == skin.guid);
                bool isNew = content.skins[index].isNew;
                content.skins[index] =
                    new SkinSave {skinId = skin.guid, isNew = isNew, isShiny = false, isOwnedByIAP = content.skins[index].isOwnedByIAP};
            }
        }

        /// <summary>
        /// Returns true only when something changed: a new skin, or a shiny upgrade of one already
        /// owned, as this save's entry shows it.
        /// </summary>
        public bool AddSkin(Skin skin, bool isShiny, bool isFromIAP = false)
        {
            if (!IsOwned(skin))
            {
                // New skins start with isNew true and count toward the session's newFluffiesCount.
                AddNewSkin(skin, isShiny, isFromIAP);
                MissionsAndAchievementsManager.Instance.OnWinSkin();
                (Services.GetService<AnalyticsService>()
                        .SessionEvent as SessionEvent)
                    .newFluffiesCount++;
                return true;
            }
            else if (isShiny && !IsShiny(skin))
            {
                SetSkinShiny(skin);
                (Services.GetService<AnalyticsService>()
                        .SessionEvent as SessionEvent)
                    .newShinysCount++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds without checking for duplicates; AddSkin only calls it after IsOwned returned
        /// false.
        /// </summary>
        void AddNewSkin(Skin skin, bool isShiny, bool isFromIAP)
        {
            content.skins.Add(new SkinSave
            {
                isNew = true, skinId = skin.guid, isShiny = isShiny, isOwnedByIAP = isFromIAP
            });
        }

        public int GetSkinCount()
        {
            return content.skins.Count;
        }

        public int GetShinyCount()
        {
            // Counts entries flagged shiny, not distinct skins.
            return content.skins.Sum(s => s.isShiny ? 1 : 0);
        }

        /// <summary>
        /// The skin must be owned: FindIndex gives -1 otherwise, and indexing the list at -1
        /// throws.
        /// </summary>
        public void SetSkinOld(Skin skin)
        {
            int index = content.skins.FindIndex(s => s.skinId == skin.guid);
            bool isShiny = content.skins[index].isShiny;
            content.skins[index] =
                new SkinSave {skinId = skin.guid, isShiny = isShiny, isNew = false, isOwnedByIAP = content.skins[index].isOwnedByIAP};
        }

        /// <summary>
        /// Same precondition as SetSkinOld; isNew and isOwnedByIAP carry over into the new entry.
        /// </summary>
        public void SetSkinShiny(Skin skin)
        {
            int index = content.skins.FindIndex(s => s.skinId == skin.guid);
            var isNew = content.skins[index].isNew;
            content.skins[index] =
                new SkinSave
                {
                    skinId = skin.guid, isNew = isNew, isShiny = true, isOwnedByIAP = content.skins[index].isOwnedByIAP
                };
        }

        /// <summary>
        /// A first request creates and stores an entry with iteration 0 and the current UTC time as
        /// its last date.
        /// </summary>
        public RewardSave GetRewardSave(Rewards.RewardData rewardData)
        {
            if (content.rewards.Any(rs => rs.rewardId == rewardData.guid))
            {
                return content.rewards.Find(rs => rs.rewardId == rewardData.guid);
            }

            RewardSave saved = new RewardSave
            {
                rewardId = rewardData.guid,
                iteration = 0,
                lastDateBinary = DateTime.UtcNow.ToBinary()
            };
            content.rewards.Add(saved);

            return saved;
        }

        public void SetRewardSave(RewardSave save)
        {
            // Replaces the entry with the same rewardId, or appends when there is none.
            int index = content.rewards.FindIndex(rs => save.rewardId == rs.rewardId);
            if (index != -1)
            {
                content.rewards[index] = save;
            }
            else
            {
                content.rewards.Add(save);
            }
        }

        public MissionSave Mission
        {
            get { return content.mission; }
            set { content.mission = value; }
        }

        public void SetMission(MissionSave missionSave)
        {
            content.mission = missionSave;
        }

        /// <summary>
        /// An unknown mission gets a new iteration 0 entry that is not stored; it persists only
        /// once passed to SetIteration.
        /// </summary>
        public MissionIteration GetIteration(Missions.Mission mission)
        {
            if (content.missionsIteration.Any(mi => mi.id == mission.guid))
            {
                return content.missionsIteration.Find(mi => mi.id == mission.guid);
            }

            return new MissionIteration {id = mission.guid, iteration = 0};
        }

        public void SetIteration(MissionIteration missionIteration)
        {
            // Replaces by id, or appends when the id is new.
            int index = content.missionsIteration.FindIndex(mi => mi.id == missionIteration.id);
            if (index >= 0)
            {
                content.missionsIteration[index] = missionIteration;
            }
            else
            {
                content.missionsIteration.Add(missionIteration);
            }
        }

        public DateTime LastClaimDate
        {
            // Decodes the value stored by UpdateLastClaimDate; a fresh Content holds one day
            // before its creation, in UTC.
            get { return DateTime.FromBinary(content.lastClaimDate); }
        }

        public void UpdateLastClaimDate(DateTime newDate)
        {
            content.lastClaimDate = newDate.ToBinary();
        }

        public int LastRewardIndex => content.lastRewardIndex;

        public void ResetRewardIndex()
        {
            // -1 makes the next IncrementRewardIndex give 0.
            content.lastRewardIndex = -1;
        }

        public void IncrementRewardIndex(int max)
        {
            // Wraps around max. With max 7, -1 becomes 0 and 6 becomes 0 again; a max of 0 throws
            // DivideByZeroException.
            content.lastRewardIndex = (content.lastRewardIndex + 1) % max;
        }

        public void SetRewardIndex(int index)
        {
            content.lastRewardIndex = index;
        }

        public bool RateUpDayPopupDisplayed()
        {
            return content.rateUpDayPopupDisplayed;
        }

        public void SetRateUpDayPopupDisplayed(bool value)
        {
            content.rateUpDayPopupDisplayed = value;
        }
        
        public int GetSkinCount(ThemeId themeId)
        {
            int count = 0;
            content.skins.ForEach(ss =>
            {
                // Looks up each owned skin's data through the DataManager indexer to read its
                // theme.
                if (DataManager.Instance.Skins[ss.skinId].themeId == themeId)
                {
                    count++;
                }
            });
            return count;
        }

        public ChallengeSave GetChallengeSave(string id)
        {
            // Get-or-create: a missing id gets an uncompleted entry that is added to content.
            ChallengeSave challengeSave = content.challengeSaves.Find(cs => cs.id == id);
            
            if (challengeSave == null)
            {
                challengeSave = new ChallengeSave
                {
                    id = id,
                    completed = false
                };
                content.challengeSaves.Add(challengeSave);
            }

            return challengeSave;
        }

        public DateTime LastChallengeDatetime
        {
            // A fresh Content holds 0, which decodes to DateTime.MinValue.
            get { return DateTime.FromBinary(content.lastChallengeDatetimeBinay); }
            set { content.lastChallengeDatetimeBinay = value.ToBinary(); }
        }

        public int ChallengeRemainingLifes
        {
            get { return content.challengeRemainingLifes; }
            set { content.challengeRemainingLifes = value; }
        }
        
        public void SetHasNoAdsHability(bool value)
        {
            content.hasNoAdsAbility = value;
        }

        public bool HasNoAdsAbility()
        {
            return content.hasNoAdsAbility;
        }
        
        public double BundleFatigue
        {
            get
            {
                // lastBundleShow holds local-time ticks; its default of DateTime.MinValue ticks
                // gives a very large value, until ResetFatigue sets it to now, which brings it
                // back to about zero.
                var dateTime = new DateTime(content.lastBundleShow);
                return (DateTime.Now - dateTime).TotalSeconds;
            }
        }

        public void ResetFatigue()
        {
            content.lastBundleShow = DateTime.Now.Ticks;
        }
        
        /// <summary>
        /// Serialized form of the save. The constructor repeats the field defaults, so every new
        /// Content, including those made when loading, starts with empty lists and these dates.
        /// </summary>
        [Serializable]
        public class Content
        {
            [NotEditable]
            public int version;

            [Header("User")]
            [GUID]
            public string userID;

            [Header("Skin")]
            public string currentSkinId;

            public List<SkinSave> skins = new List<SkinSave>();

            [Header("Rewards")]
            public List<RewardSave> rewards = new List<RewardSave>();

            [Header("Scoring")]
            public int bestScore;

            [Header("Money")]
            public int gold;

            [Header("Games")]
            public int gamesCount;

            [Header("GatchaRuns")]
            public int gatchaTurns;

            [NonSerialized]
            [Header("Playtime")]
            public DateTime startPlayDate = DateTime.Now;

            public TimeSpan totalPlayTime = new TimeSpan(0L);

            [Header("Achievements Conditions Progress")]
            public List<AchievementObjectiveSave> achievementObjectivesSaves;

            public GlobalAchievementsObjectiveSave globalAchievementsObjectivesSave;

            [Header("Mission")]
            public MissionSave mission;

            public List<MissionIteration> missionsIteration = new List<MissionIteration>();

            [Header("Reward calendar")]
            public long lastClaimDate = DateTime.UtcNow.AddDays(-1.0).ToBinary();
            public int lastRewardIndex = -1;

            [Header("Rate up day Popup")]
            public bool rateUpDayPopupDisplayed;
            
            [Header("Challenges")]
            public long lastChallengeDatetimeBinay;
            public int challengeRemainingLifes;
            public List<ChallengeSave> challengeSaves;

            [Header("Bundle")]
            public long lastBundleShow;

            [SerializeField]
            public bool hasNoAdsAbility;

            public Content()
            {
                skins = new List<SkinSave>();
                rewards = new List<RewardSave>();
                startPlayDate = DateTime.Now;
                totalPlayTime = new TimeSpan(0L);
                missionsIteration = new List<MissionIteration>();
                lastClaimDate = DateTime.UtcNow.AddDays(-1.0).ToBinary();
                lastRewardIndex = -1;
                challengeSaves = new List<ChallengeSave>();
                lastBundleShow = DateTime.MinValue.Ticks;
            }
        }
    }
}
