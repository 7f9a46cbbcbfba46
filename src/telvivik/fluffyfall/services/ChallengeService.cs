/*
 * Chooses the player's challenge and manages the daily life count stored in the save. DoInit
 * builds the first challenge and then the configured challenges sorted by order, pairing each with
 * its save entry and a life-restore delay taken from remote data. GetChallenge returns null until
 * enough games have been played. After that it serves the first challenge until it is completed,
 * then the day's challenge from a rotation counted from the remote start date. It resets lives and
 * the challenge step on a new day, and refills lives once the restore delay has passed since the
 * last recorded time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.challenges;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.services.save.v1_0_13;
using quarefen.core;
using quarefen.core.remote;
using quarefen.tools.editortools;
using UnityEngine;

namespace telvivik.fluffyfall.services
{
    /// <summary>
    /// The first challenge is kept apart from the rotation list and is served before any rotating
    /// challenge.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/ChallengesConfig")]
    public class ChallengesConfig : ScriptableObject
    {
        [Header("First Challenge")]
        public ChallengeConfig firstChallenge;

        [Header("Challenges")]
        public List<ChallengeConfig> challenges;
    }

    [Serializable]
    public class ChallengeConfig
    {
        [Header("Config")]
        public string name;
        [GUID]
        public string id;
        public bool isEnabled;
        /// <summary>
        /// DoInit sorts the rotation by this value. OrderBy is stable, so equal values keep their
        /// list order.
        /// </summary>
        public int order;

        [Header("Description")]
        public string descritpionKey;

        [Header("Gameplay")]
        public GameplaySetup gameplay;
        public int[] objectives;

        [Header("Skin")]
        public bool setSkin = false;
        [ActivatedBy("setSkin")]
        public string challengeSkinName;
        [ActivatedBy("setSkin")]
        public string challengeSkinId;

        [Header("Reward")]
        public SpinReward goldReward;
        public bool rewardAFluffy = false;
        [ActivatedBy("rewardAFluffy")]
        public string fluffyRewardGUID;

        [Header("Gameplay Addons")]
        public List<ChallengeGameplayAddon> gameplayAddons;
    }

    public class ChallengeService
    : Service<ChallengeServiceData>
    {

        public ChallengeEvent ChallengeEvent { get; set; }


        public Challenges challenges
        {
            get;
            private set;
        }

        private SaveService saveService;

        private Queue<Challenge> lastChallenges = new Queue<Challenge>();

        private int gamesCountAtLastChallenge;
        private int challengesSinceUncomplete;


        protected override void DoInit()
        {

            saveService = Services.GetService<SaveService>();

            challenges = new Challenges();

            challenges.firstChallenge = new Challenge(
                settings.challengesConfig.firstChallenge,
                saveService.Save.GetChallengeSave(settings.challengesConfig.firstChallenge.id)
            );

            // The delay is read from remote data once, here at init, so later remote changes do
            // not reach already built challenges.
            challenges.firstChallenge.TimeToRestoreLifes = TimeSpan.FromMinutes(settings.RestoreLifesDelay);

            var configuredChallenges = settings
                .challengesConfig
                .challenges
                .OrderBy(c => c.order);

            foreach (var config in configuredChallenges)
            {

                // Each config is matched to its saved progress by id, so changing an id detaches
                // existing progress.
                var challenge = new Challenge(config, saveService.Save.GetChallengeSave(config.id));

                challenge.TimeToRestoreLifes = TimeSpan.FromMinutes(settings.RestoreLifesDelay);

                challenges.Add(challenge);
            }
        }

        public Challenge GetChallenge()
        {
            Kilogger.Info("CHALLENGES SERVICE :: GET CHALLENGE");

            var save = saveService.Save;

            // 1 - Minimum games played
            if (save.GamesCount < settings.minTotalGamesToStartChallenges)
            {
                // Callers must handle null, which is returned while the player is below the
                // minimum game count.
                return null;
            }

            // The first challenge is returned until its save marks it completed. Only after that
            // does the daily rotation apply.
            Challenge challenge = challenges.firstChallenge.Save.completed == false
                ? challenges.firstChallenge
                : GetTodayChallenge();
            // The event is created once and keeps the name of whichever challenge was returned
            // first.
            if (this.ChallengeEvent == null)
            {
                this.ChallengeEvent = new ChallengeEvent() { challengeName = challenge.Config.name };
            }
            // RESET Challenge if day difference
            DateTime saveDate = save.LastChallengeDatetime;
            if (saveDate.Date != DateTime.Now.Date)
            {
                // On a new day, lives return to the starting count, the timestamp moves to now and
                // the challenge restarts at step 0. The fresh timestamp keeps the next check from
                // firing on the same call.
                save.ChallengeRemainingLifes = settings.StartNumberOfLifeForChallenge;
                save.LastChallengeDatetime = DateTime.Now;
                challenge.Save.currentStep = 0;
            }

            // Example: with a 30 minute delay and a last time of 10:00, a call at 10:31 restores
            // lives and moves the timestamp to 10:31.
            if (DateTime.Now - save.LastChallengeDatetime
                > TimeSpan.FromMinutes(settings.RestoreLifesDelay)
                )
            {
                save.ChallengeRemainingLifes = settings.StartNumberOfLifeForChallenge;
                save.LastChallengeDatetime = DateTime.Now;

            }

            return challenge;
        }

        private Challenge GetTodayChallenge()
        {

            ChallengesRemoteData challengesData = RemoteModels.GetRemoteModel<ChallengesRemoteData>();

            DateTime date = DateTime.Now;
            // If parsing fails, the out value becomes DateTime.MinValue, so the day count runs
            // from year 1 instead of the default date.
            DateTime.TryParseExact(
                challengesData.ChallengeStartDate,
                "dd/MM/yyyy",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out date
            );

            // Example: a start of 09/03/2018 and today 12/03/2018 give 3. With 5 challenges in the
            // rotation, that picks index 3.
            int daysSinceStart = (DateTime.Now.Date - date).Days;

            //  Debug force challenge tab number
            if (Debug.isDebugBuild)
            {
                // Every debug build uses the configured value, even when it is left at 0, which
                // then always picks the first rotation entry.
                daysSinceStart = settings.debugNumberOfDaysSinceStart;
            }
            // A start date in the future gives a negative count, which wraps backwards over the
            // rotation; an empty rotation divides by zero.
            return challenges[(daysSinceStart % challenges.Count + challenges.Count) % challenges.Count];
        }

        /// <summary>
        /// The first challenge is checked before the rotation list, so it wins if the same id
        /// appears in both.
        /// </summary>
        private Challenge GetChallenge(string challengeId)
        {
            if (challenges.firstChallenge.Id == challengeId)
            {
                return challenges.firstChallenge;
            }

            return challenges.Find(c => c.Id == challengeId);
        }
    }
}
