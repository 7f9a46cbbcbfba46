/*
 * Runs one challenge during play by pairing its static config with its saved progress. A run
 * starts with SetChallengeStarted, which spends a life, bumps the tries counters and fixes the
 * objective. UpdateScore is then called with each new score; it marks the win once and raises
 * OnWin and OnScoreUpdated. Game start, position and game over are forwarded to the config's
 * gameplay addons. Lives and the last try time live in the shared game save, so every Challenge
 * instance reads and writes the same values.
 */
using UnityEngine;
using quarefen.core;
using System;
using telvivik.fluffyfall.challenges;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.remote;
using telvivik.fluffyfall.skins;

namespace telvivik.fluffyfall.services
{
    public class Challenge : Model
    {
        /// <summary>
        /// Leaves Config and Save null; members that read them throw a NullReferenceException until
        /// an instance built with the other constructor is used.
        /// </summary>
        public Challenge()
        {
            
        }
        public Challenge(ChallengeConfig config, ChallengeSave save)
        {
            Save = save;
            Config = config;
        }

        public string Id { get { return Config.id; } }

        public ChallengeConfig Config { get; private set; }
        public ChallengeSave Save{ get; private set; }

        /// <summary>
        /// Clamps the step into the objectives array, so a step past the end reads the last
        /// objective: with three objectives and currentStep 5, index 2 is used.
        /// </summary>
        public int Objective { get { return Config.objectives[Mathf.Clamp(Save.currentStep, 0, Config.objectives.Length - 1)]; } }
        public Skin RewardedSkin { get { return Config.rewardAFluffy ? DataManager.Instance.Skins.GetSkin(Config.fluffyRewardGUID) : null; } }

        public TimeSpan TimeToRestoreLifes { get; set; }
        /// <summary>
        /// Minutes left before the next try: the restore time minus the time since the last
        /// challenge, clamped to at least 1 and at most the full restore time. With a 60-minute
        /// restore time and a try 45 minutes ago it gives 15; once the restore time has passed it
        /// gives 1.
        /// </summary>
        public int TimeToNextTry {
            get {
                var ss = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
                var timeLeft = TimeToRestoreLifes - (DateTime.Now - ss.Save.LastChallengeDatetime);
                return Mathf.Clamp((int)timeLeft.TotalMinutes, 1, (int)TimeToRestoreLifes.TotalMinutes);
            }
        }

        /// <summary>
        /// Advances the saved step by one but never past the last objective, so finishing the last
        /// step leaves currentStep where it is and only sets completed.
        /// </summary>
        void SetChallengeComplete()
        {
            Save.completed = true;
            Save.currentStep = Mathf.Clamp(Save.currentStep+1, 0, Config.objectives.Length - 1);
        }

        public bool Accepted { get; set; }

        public int RemainingLifes {
            get {
                return Services.GetService<save.SaveService>().Save.ChallengeRemainingLifes;
            }
            set {
                Services.GetService<save.SaveService>().Save.ChallengeRemainingLifes = value;
            }
        }

        public DateTime LastChallengeDateTime {
            get {
                return Services.GetService<save.SaveService>().Save.LastChallengeDatetime;
            }
            set {
                Services.GetService<save.SaveService>().Save.LastChallengeDatetime = value;
            }
        }

        float currentScore;
        public bool Won { get; private set; }
        public int CurrentObjective { get; private set; }
        public event Action OnWin;
        public event Action<float> OnScoreUpdated;

        public void SetChallengeStarted()
        {
            Won = false;
            var ss = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
            bool hasRetryChallengeFree = ss.Save.HasSkinAttribute(skins.Attribute.retryChallengeForFree);
            if (!hasRetryChallengeFree)
            {
                RemainingLifes--;
            }

            var challengeEvent = Services.GetService<telvivik.fluffyfall.services.ChallengeService>().ChallengeEvent;
            if(challengeEvent != null) 
            {
                challengeEvent.triesCount++;
                if (Save.currentStep == 0)
                {
                    challengeEvent.firstStepTriesCount++;
                }
            }

            LastChallengeDateTime = DateTime.Now;

            currentScore = 0;
            // Copied from Objective here because SetChallengeComplete advances currentStep during
            // the run; without this copy, winning would raise the target in the middle of the
            // game.
            CurrentObjective = Objective;
        }

        public void SetGameStarted()
        {
            Config.gameplayAddons.ForEach(gpa => gpa.OnGameStart());
        }

        public void UpdatePosition(Vector3 deltaPosition, Vector3 fallDelta, Vector3 horizontalDelta)
        {
            Config.gameplayAddons.ForEach(gpa => gpa.OnPositionUpdate(deltaPosition, fallDelta, horizontalDelta));
        }

        public void UpdateScore(float score)
        {
            currentScore = score;

            if (currentScore > Save.bestScore)
            {
                Save.bestScore = Mathf.FloorToInt(currentScore);
            }
            
            // A win needs the score to be strictly above the objective and happens only once per
            // run: with objective 100, a score of 100.4 wins and 100 does not.
            if(currentScore > CurrentObjective && !Won)
            {
                Won = true;

                SetChallengeComplete();

                if (OnWin != null)
                {
                    OnWin();
                }
            }
            
            // After a win, listeners see the score capped at the objective, while the addons below
            // still receive the raw score.
            if(Won)
            {
                currentScore = CurrentObjective;
            }

            if (OnScoreUpdated != null)
            {
                OnScoreUpdated(currentScore);
            }
            Config.gameplayAddons.ForEach(gpa => gpa.OnScoreUpdate(score));
        }

        public void SetGameOver()
        {
            Config.gameplayAddons.ForEach(gpa => gpa.OnGameEnded());
        }
    }

    [Serializable]
    public class ChallengeSave
    {
        public string id;
        public bool completed;
        public int bestScore;
        public int currentStep;
    }
}
