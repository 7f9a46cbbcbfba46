/*
 * Runs the daily reward calendar from two saved values, the last reward index and the last claim
 * date. RewardIndexToShow uses them to decide whether a reward is due and which day of the cycle
 * comes next. ShowCalendar loads the calendar scene additively, builds the reward through
 * GenerateReward and GetRewardForIndex, and hands it to the scene manager. The manager's OnClaimed
 * event calls OnRewardClaimed, which advances the saved index and date, grants gold or a skin, and
 * saves. A skin reward falls back to 100 gold when RandomSkinService finds no suitable skin left.
 */
using System;

using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.notifications;

using quarefen.core;
using quarefen.tools.editortools;
using quarefen.saver;
using telvivik.fluffyfall.services;
using UnityEngine;
using telvivik.fluffyfall.ui;
using UnityEngine.SceneManagement;
using quarefen.core.remote;
using telvivik.fluffyfall.remote;

namespace telvivik.fluffyfall.calendar
{
    public class RewardCalendarValue
    : Model
    {
        public int rewardIndex;
        public RewardCalendarData.RewardValue rewardValue;
        public Skin rewardedSkin;
    }


    public class RewardCalendarService
    : Service<RewardCalendarData>
    {

        /// <summary>
        /// True only when the last claim was on an earlier calendar day. The same day, or a claim
        /// date later than now, means nothing is due.
        /// </summary>
        public bool HasARewardToClaim
        {
            get
            {
                return RewardIndexToShow(out int index);
            }
        }

        private int RandomTurns;

        private RandomSkinService randomSkinService;

        protected override void DoInit()
        {
            // GenerateReward needs this cached service, so ShowCalendar only works after init.
            randomSkinService = Services.GetService<RandomSkinService>();
        }

        public void ShowCalendar(Action callback)
        {
            Kilogger.Info("CALENDAR REWARD SERVICE :: CLAIM REWARD");

            SceneLoader.Load<RewardCalendarManager>(
                settings.calendarScene,
                (RewardCalendarManager rcm) =>
                {
                    // The reward is built only after the scene has loaded, inside the load
                    // callback.
                    RewardCalendarValue rewardValue = GenerateReward();

                    rcm.Prepare(rewardValue);
                    // The handlers are attached before Show so that a claim made in the scene
                    // reaches the save. OnClosed hands control back to the caller's callback.
                    rcm.OnClaimed += OnRewardClaimed;
                    rcm.OnClosed += callback;
                    rcm.Show();
                },
                loadMode: LoadSceneMode.Additive // becaus of loading
                );
        }

        public void OnRewardClaimed(RewardCalendarValue rewardValue)
        {
            Kilogger.Info($"CALENDAR REWARD SERVICE :: REWARD CLAIMED : {rewardValue.rewardValue}");

            SaveService saveService = Services.GetService<SaveService>();
            // The index and claim date are written before the reward is granted. From this point
            // HasARewardToClaim returns false for the rest of the day.
            saveService.Save.IncrementRewardIndex(max: settings.rewards.Count);
            saveService.Save.UpdateLastClaimDate(DateTime.Now);

            // Error only logs. Fluffy and Shiny add the chosen skin, shiny only for Shiny. Every
            // other value is treated as gold, for example g80 adds 80 gold.
            switch (rewardValue.rewardValue)
            {
                case RewardCalendarData.RewardValue.Error: Kilogger.Error("There was an error with the reward"); break;
                case RewardCalendarData.RewardValue.Fluffy:
                case RewardCalendarData.RewardValue.Shiny:
                    saveService.Save.AddSkin(skin: rewardValue.rewardedSkin, isShiny: rewardValue.rewardValue == RewardCalendarData.RewardValue.Shiny, isFromIAP: false);
                    break;
                default:

                    // The cast works because each gold member's numeric value is its amount.
                    int gold = (int)rewardValue.rewardValue;
                    saveService.Save.AddGold(gold);

                    break;
            }

            saveService.SaveGame((bool success) => { Kilogger.Debug("Game Save after calendar collected"); }, reportAchivements: true);
        }


        private RewardCalendarValue GenerateReward()
        {
            int index = 0;
            // The bool result is ignored. When no reward is due, this builds the reward at the
            // currently saved index.
            this.RewardIndexToShow(out index);

            RewardCalendarData.RewardValue reward = GetRewardForIndex(index);

            Skin skin = null;
            bool isShiny = false;

            if (reward == RewardCalendarData.RewardValue.Fluffy)
            {
                // A Fluffy reward asks for an unowned non-shiny skin, since noShiny overrides
                // shininess.
                skin = randomSkinService.PickRandomSkin(out isShiny, noDuplicates: true, forceShiny: false, noShiny: true);

                // in case no more normal skins to spin, give 100 gold
                if (skin == null)
                {
                    reward = RewardCalendarData.RewardValue.g100;
                }
            }
            else if (reward == RewardCalendarData.RewardValue.Shiny)
            {
                // A Shiny reward forces a shiny draw and excludes only skins already owned as
                // shiny.
                skin = randomSkinService.PickRandomSkin(out isShiny, noDuplicates: true, forceShiny: true, noShiny: false);

                // in case no more shiny skins to spin, give 100 gold
                if (skin == null)
                {
                    reward = RewardCalendarData.RewardValue.g100;
                }
            }

            RewardCalendarValue rewardValue = new RewardCalendarValue();
            rewardValue.rewardIndex = index;
            rewardValue.rewardedSkin = skin;
            rewardValue.rewardValue = reward;


            return rewardValue;
        }

        private RewardCalendarData.RewardValue GetRewardForIndex(int index)
        {
            // An index outside the list, including any index when the list is empty, yields Error
            // instead of throwing.
            if (index >= this.settings.rewards.Count || index < 0)
            {
                return RewardCalendarData.RewardValue.Error;
            }
            else
            {
                return settings.rewards[index];
            }

        }

        /// <summary>
        /// Works out the next day's index from the saved one. For example, with 6 rewards, saved
        /// index 2 and a claim yesterday, it returns true with index 3. Saved index 5 wraps to
        /// (5+1)%6 = 0. A claim today returns false with the saved index. An empty reward list
        /// makes the modulo divide by zero.
        /// </summary>
        private bool RewardIndexToShow(out int index)
        {
            SaveService saveService = Services.GetService<SaveService>();

            int rewardIndex = saveService.Save.LastRewardIndex;
            DateTime lastClaimDate = saveService.Save.LastClaimDate;

            // The mock applies only in debug builds and pretends the last claim was yesterday.
            // With 6 rewards, mockDay 3 gives rewardIndex 2, so index 3 is shown. mockDay 0 gives
            // -1 % 6 = -1, so index 0 is shown.
            if (settings.isMocked && Debug.isDebugBuild)
            {
                rewardIndex = (settings.mockDay - 1) % settings.rewards.Count;
                lastClaimDate = DateTime.Now.AddDays(-1);
            }

            // A claim date in the future, for example after the device clock was set back, counts
            // as already claimed today.
            if (IsSameDay(lastClaimDate, DateTime.Now) || DateTime.Now < lastClaimDate)
            {
                index = rewardIndex;
                return false;
            }

            index = (rewardIndex + 1) % settings.rewards.Count;
            return true;
        }

        private bool IsSameDay(DateTime t1, DateTime t2)
        {
            return t1.Date == t2.Date;
        }

        /// <summary>
        /// True when the second date falls on the calendar day right after the reference date,
        /// ignoring the time of day.
        /// </summary>
        private bool IsOnDayLater(DateTime reference, DateTime dayPlusOne)
        {
            return reference.Date.AddDays(1) == dayPlusOne.Date;
        }

    }
}
