/*
 * Tracks the player's timed missions and platform achievements, and reports achievement progress
 * through Unity's Social API. Game code calls the public On* hooks, such as OnPointScored and
 * OnObstacleHit. Each hook raises a private mission event and, where one exists, a private
 * achievement event. SetupMission subscribes mission handlers for the current mission's type and
 * frame, and those handlers feed MissionProgress. AchievementsSetup subscribes one set of handlers
 * per achievement objective; these change the objective save's progress and call
 * AchievementData.UpdateCompletion, which reports steps. Init must run first, because it loads the
 * save service, the mission save and the current mission.
 */
using quarefen.core;
using telvivik.fluffyfall.achievements;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.services.save.v1_0_13;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using AchievementObjectiveSave = telvivik.fluffyfall.services.save.v1_0_13.AchievementObjectiveSave;
using StepSave = telvivik.fluffyfall.services.save.v1_0_13.StepSave;

namespace telvivik.fluffyfall.missions
{
    /// <summary>
    ///  this class manages missions and missions progression
    ///  it has to be persistent
    /// </summary>
    public class MissionsAndAchievementsManager : MonoBehaviour
    {
        /// <summary>
        /// Cooldown after a mission is rewarded before the next one can be unlocked: three hours,
        /// or less with the timeBetweenMissionsDown skin attribute.
        /// </summary>
        private static TimeSpan TimeBetweenMissions = new TimeSpan(3, 0, 0);


        #region class that manages different steps of achievements
        /// <summary>
        /// Pairs one achievement definition with its persisted save. The definition lists steps,
        /// each bound to a platform achievement id with its own target, and all the steps share the
        /// single save.progress value. For example, with step targets 10, 50 and 100, a progress of
        /// 60 completes the first two steps and reports the third as 60%.
        /// </summary>
        private class AchievementData
        {
            public Achievements.AchievementObjective objective;
            public AchievementObjectiveSave save;

            /// <summary>
            /// True when no step is still incomplete, which includes an objective whose save holds
            /// no steps at all.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    foreach (StepSave step in save.steps)
                    {
                        if (!step.completed)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// True when every step is marked commited. A step is only marked commited after the
            /// platform confirms the report of a completed step.
            /// </summary>
            public bool IsReported
            {
                get
                {
                    foreach (StepSave step in save.steps)
                    {
                        if (!step.commited)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// Walks the uncommitted steps, marks each one completed once the shared progress
            /// reaches its target, and decides whether to report it. A step that becomes completed
            /// in this pass is always reported. An already completed step, or a partial
            /// non-one-shot step, is reported only when forceReport is set. The completed flag is
            /// set here but never cleared.
            /// </summary>
            public void UpdateCompletion(bool forceReport)
            {
                foreach (StepSave stepSave in save.steps)
                {
                    // A commited step has already been confirmed by the platform, so it needs no
                    // further checks or reports.
                    if (stepSave.commited) continue;

                    Achievements.AchievementStep stepObjective = GetStepObjective(stepSave);

                    if (stepObjective == null)
                    {
                        Kilogger.Warn("UNKNOWN ACHIEVEMENT STEP SAVE WAS FOUND");
                        continue;
                    }

                    // Captured before the target check so that a step completed in this pass is
                    // reported once, even when forceReport is false.
                    bool wasCompleted = stepSave.completed;

                    // A step completes once progress reaches its target.
                    if (save.progress >= stepObjective.objective)
                    {
                        stepSave.completed = true;
                    }

                    if (stepSave.completed)
                    {
                        if (!wasCompleted || forceReport)
                        {
                            ReportStep(stepSave, stepObjective);
                        }
                    }
                    else
                    {
                        // One-shot steps send no partial progress, so an incomplete one is never
                        // reported.
                        if (!stepObjective.oneShot && forceReport)
                        {
                            ReportStep(stepSave, stepObjective);
                        }
                    }
                }

            }

            /// <summary>
            /// Sends one step's percentage to the platform. It skips the send when the user is
            /// unauthenticated, when the step is already commited, when progress has not changed
            /// since the last report, or when progress is under 1%. For example, a progress of 30
            /// against a target of 200 gives 15 and is sent; 1 against 200 gives 0.5 and is not.
            /// </summary>
            private void ReportStep(StepSave stepSave, Achievements.AchievementStep stepObjective)
            {
                Kilogger.Debug("ACHIEVEMENTS MANAGER :: REPORTING STEP " + stepObjective.name + " AT " + save.progress);

                if (!DataManager.Instance.IsUserAuthenticated)
                {
                    Kilogger.Debug("ACHIEVEMENT MANAGER :: CANNOT REPORT STEP OF UNAUTHENTICATED USER");
                    return;
                }

                if (stepSave.commited)
                {
                    Kilogger.Debug("ACHIEVEMENTS MANAGER :: TRYING TO REPORT ALREADY COMMITED STEP");
                    return;
                }

                if (stepSave.LastReported == save.progress)
                {
                    Kilogger.Debug("ACHIEVEMENTS MANAGEr :: NOT REPORTING BECAUSE NO PROGRESS");
                    return;
                }

                // Recorded before the 1% check and before the asynchronous result arrives. After a
                // failed or skipped send, the same step is retried only once progress differs from
                // this value.
                stepSave.LastReported = save.progress;

                float currentPercent = Mathf.Clamp((save.progress / stepObjective.objective) * 100f, 0, 100);

                if (currentPercent < 1)
                {
                    Kilogger.Debug("ACHIEVEMENTS MANAGER :: NOT REPORTING SUCCES AT LESS THAN 1 PERCENT");
                    return;
                }

                // The callback runs when the platform answers. Only a successful report of a
                // completed step sends the analytics event and sets commited. Partial progress
                // reports never commit a step, so those steps stay eligible for later reports.
                Social.ReportProgress(stepObjective.achievementId, currentPercent, success =>
                {
                    if (success)
                    {
                        if (stepSave.completed)
                        {
                            var analyticsService = Services.GetService<quarefen.services.analytics.AnalyticsService>();
                            analyticsService.SendEvent(new AchievementEvent()
                            {
                                achievement = stepObjective.name
                            });
                            stepSave.commited = true;
                        }
                    }
                    else
                    {
                        Kilogger.Debug("ACHIEVEMENTS MANAGER :: ERROR WHEN UPDATING ACHIEVEMENT " + stepObjective.name);
                    }
                });
            }

            /// <summary>
            /// Forces a report pass over every uncommitted step. SetupAchievement uses it when an
            /// objective is complete but not yet fully confirmed.
            /// </summary>
            public void ReportAchievement()
            {
                Kilogger.Debug("ACHIEVEMENTS MANAGER :: REPORTING ACHIEVEMENT " + objective.name);

                UpdateCompletion(true);
            }

            /// <summary>
            /// Matches the step save's id against the achievementId of the definition's steps. Find
            /// returns the first match. Null means the save holds a step the definition no longer
            /// has.
            /// </summary>
            private Achievements.AchievementStep GetStepObjective(StepSave stepSave)
            {
                if (objective.steps.Any(so => so.achievementId == stepSave.id))
                {
                    return objective.steps.Find(so => so.achievementId == stepSave.id);
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Reconciles each step save with the platform's own record. Steps missing from the
            /// store or from the definition are skipped. A step the store shows as completed is
            /// marked completed and commited locally. One-shot steps are either resent, if
            /// completed but unconfirmed, or reset. For other steps, the store's percentage wins
            /// when it is ahead of the save; otherwise the local progress is reported.
            /// </summary>
            public void UpdateFromStore(List<IAchievement> achievementsFromStore)
            {
                foreach (StepSave stepSave in save.steps)
                {
                    Kilogger.Debug("ACHIVEMENTS :: UPDATING FROM STORE " + stepSave.name);

                    IAchievement achievementFromStore = achievementsFromStore.Find(a => a.id == stepSave.id);

                    if (achievementFromStore == null)
                    {
                        Kilogger.Error("ACHIEVEMENTS :: COULD NOT FIND " + stepSave.name + " IN STORE");
                        continue;
                    }

                    Achievements.AchievementStep stepObjective = GetStepObjective(stepSave);

                    if (stepObjective == null)
                    {
                        Kilogger.Error("ACHIVEMENETS :: COULD NOT FIND " + stepSave.name + " IN OBJECTIVES");
                        continue;
                    }

                    if (achievementFromStore.completed)
                    {
                        Kilogger.Debug("ACHIEVEMENTS :: DROPPING " + stepObjective.name + ", ALREADY COMPLETED");

                        // Both flags are set so that later UpdateCompletion passes skip this step
                        // entirely.
                        stepSave.commited = true;
                        stepSave.completed = true;
                        continue;
                    }

                    if (stepObjective.oneShot)
                    {
                        if (stepSave.completed && !stepSave.commited)
                        {
                            Kilogger.Debug("ACHIEVEMENTS :: " + stepObjective.name + " WAS COMPLETED BUT NOT COMMITED, RESENDING");

                            // A one-shot step completed locally but never confirmed is sent again,
                            // and its progress is kept.
                            ReportStep(stepSave, stepObjective);
                            continue;
                        }

                        Kilogger.Debug("ACHIEVEMENTS :: RESET FROM STORE " + stepObjective.name);

                        stepSave.commited = false;
                        stepSave.completed = false;
                        // save.progress is shared by all steps of the objective, so this reset
                        // also lowers the progress seen by steps handled later in this loop.
                        save.progress = 0;
                    }
                    else
                    {
                        // Cleared so that ReportStep does not skip the step. A completed step
                        // becomes commited again only after a successful report.
                        stepSave.commited = false;

                        float currentPercent = Mathf.Clamp((save.progress / stepObjective.objective) * 100f, 0, 100);

                        if (currentPercent < achievementFromStore.percentCompleted)
                        {
                            // Converts the store's percentage back into progress units. For
                            // example, 40% of a target of 250 gives 0.4 × 250 = 100, rounded to
                            // the nearest integer.
                            int newProgress = Mathf.RoundToInt(((float)achievementFromStore.percentCompleted * .01f) * stepObjective.objective);
                            Kilogger.Debug("ACHIEVEMENTS :: UPDATING " + stepObjective.name + " AS IT IS MORE ADVANCED THAN SAVE : " + save.progress + " IN SAVE AND " + newProgress + " IN STORE ACHIEVEMNTS (" + achievementFromStore.percentCompleted + "%)");

                            save.progress = newProgress;
                        }
                        else
                        {
                            // Only reached when the local percentage is at least the store's, so
                            // the local progress is the one sent.
                            if (save.progress >= stepObjective.objective)
                            {
                                Kilogger.Debug("ACHIEVEMENTS :: MARKING " + stepObjective.name + " COMPLETED");
                                stepSave.completed = true;
                            }

                            ReportStep(stepSave, stepObjective);
                        }


                    }
                }
            }
        }
        #endregion

        #region static acces

        /// <summary>
        /// The single live manager. It is set by Awake, or found lazily in the scene by Instance.
        /// </summary>
        private static MissionsAndAchievementsManager instance;
        /// <summary>
        /// Returns the cached instance, or searches the scene for one when none is cached. It may
        /// return null, after logging a warning, if no manager exists.
        /// </summary>
        public static MissionsAndAchievementsManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<MissionsAndAchievementsManager>();

                    if (!instance)
                    {
                        Kilogger.Warn("There is no MissionsAndAchivementsManager but one script is trying to access it");
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// The first manager to wake claims the instance. Any later manager destroys its own
        /// GameObject. An object already found through Instance sees itself as the instance and
        /// survives.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
            {
                if (instance != this)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                instance = this;
            }
        }
        #endregion

        #region missions

        /// <summary>
        /// Pool of mission definitions that NewMission picks from at random.
        /// </summary>
        [SerializeField]
        private Missions missions;

        /// <summary>
        /// The definition whose guid equals missionSave.id. It is null until Init or NewMission
        /// finds one, and ClearMission sets it back to null.
        /// </summary>
        Missions.Mission currentMission;
        private MissionSave missionSave;
        /// <summary>
        /// Per-mission counter that selects which entry of currentMission.objectives is the target.
        /// SetMissionRewarded advances it, so repeated plays of a mission get later targets.
        /// </summary>
        private MissionIteration currentIteration;

        /// <summary>
        /// Gate for MissionProgress. SetupMission sets it to false, and StartAcknowlegdeProgression
        /// sets it to true.
        /// </summary>
        private bool missionProgressStarted;

        public event Action<float> OnMissionProgress;
        public event Action OnMissionComplete;
        public event Action OnResetMissionProgress;

        public Missions.Mission CurrentMission
        {
            get
            {
                return currentMission;
            }
        }

        /// <summary>
        /// True while the objective is reached but the reward has not been claimed through
        /// SetMissionRewarded.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return missionSave.complete && !missionSave.rewarded;
            }
        }

        /// <summary>
        /// Clamps the iteration to the last objective and writes the clamped value back into
        /// currentIteration. For example, with objectives [10, 20, 30] and iteration 5, the
        /// iteration becomes 2 and the getter returns 30. An empty objectives list gives index -1,
        /// and the indexer throws.
        /// </summary>
        public float Objective
        {
            get
            {
                if (currentIteration.iteration >= currentMission.objectives.Count)
                {
                    currentIteration.iteration = currentMission.objectives.Count - 1;
                }
                return currentMission.objectives[currentIteration.iteration];
            }
        }

        /// <summary>
        /// Raw progress of the current mission in the units of its objective, such as points,
        /// distance or hit counts.
        /// </summary>
        public float Progession
        {
            get
            {
                return missionSave.progress;
            }
        }

        /// <summary>
        /// Time left until the cooldown that started at the last reward ends; negative once it has
        /// passed. lastRewardTime holds a DateTime.ToBinary value. With the skin attribute, the
        /// wait is the smaller of 180 minutes and Skins.maxTimeBetweenMissions. For example, a
        /// maximum of 60 minutes means a new mission is available one hour after the reward.
        /// </summary>
        public TimeSpan TimeToNextMission
        {
            get
            {
                if (saveService.Save.HasSkinAttribute(skins.Attribute.timeBetweenMissionsDown))
                {
                    double minutesFromMissionEnd = Math.Min(TimeBetweenMissions.TotalMinutes, DataManager.Instance.Skins.maxTimeBetweenMissions);

                    return DateTime.FromBinary(missionSave.lastRewardTime).ToUniversalTime() + TimeSpan.FromMinutes(minutesFromMissionEnd) - DateTime.UtcNow;

                }
                else
                {
                    return DateTime.FromBinary(missionSave.lastRewardTime).ToUniversalTime() + TimeBetweenMissions - DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// The same cooldown as TimeToNextMission, expressed as the absolute UTC moment when it
        /// ends.
        /// </summary>
        public DateTime TimeForNextMission
        {
            get
            {

                if (saveService.Save.HasSkinAttribute(skins.Attribute.timeBetweenMissionsDown))
                {
                    double minutesFromMissionEnd = Math.Min(TimeBetweenMissions.TotalMinutes, DataManager.Instance.Skins.maxTimeBetweenMissions);

                    return DateTime.FromBinary(missionSave.lastRewardTime).ToUniversalTime() + TimeSpan.FromMinutes(minutesFromMissionEnd);

                }
                else
                {
                    return DateTime.FromBinary(missionSave.lastRewardTime).ToUniversalTime() + TimeBetweenMissions;

                }
            }
        }

        /// <summary>
        /// True only when a current mission is known, has been started by NewMission, and has not
        /// yet reached its objective.
        /// </summary>
        public bool IsMissionActive
        {
            get
            {
                if (currentMission != null)
                {
                    return missionSave.active && !missionSave.complete;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Requires no running mission and a cooldown that has ended; a remaining time of exactly
        /// zero does not yet qualify.
        /// </summary>
        public bool CanUnlockNewMission
        {
            get
            {
                return !IsMissionActive && TimeToNextMission < TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Must run before any member that uses saveService or missionSave. A saved mission id that
        /// matches no definition leaves currentMission null, so IsMissionActive reads false until
        /// NewMission picks a mission. It ends by subscribing the achievement handlers.
        /// </summary>
        public void Init()
        {
            Kilogger.Info("MISSIONMANAGER :: INIT ");
            saveService = Services.GetService<SaveService>();

            missionSave = saveService.Save.Mission;

            // Guards against an unassigned missions asset before searching it.
            if (missions && missions.missions.Any(m => m.guid == missionSave.id))
            {
                currentMission = missions.missions.Find(m => m.guid == missionSave.id);
                currentIteration = saveService.Save.GetIteration(currentMission);
            }

            AchievementsSetup();

        }


        #region achievements
        /// <summary>
        /// Wraps each achievement objective with its save and subscribes its handlers. These
        /// subscriptions are not removed by UnSetupMission, and each call to this method adds
        /// another set.
        /// </summary>
        public void AchievementsSetup()
        {
            Kilogger.Info("ACHIEVEMENTS :: INIT");

            foreach (Achievements.AchievementObjective objective in achievements.objectives)
            {
                AchievementObjectiveSave objectiveSave = saveService.Save.GetAchievementObjectiveSave(objective);

                AchievementData data = new AchievementData()
                {
                    save = objectiveSave,
                    objective = objective
                };

                SetupAchievement(data);
            }
        }

        /// <summary>
        /// Achievement definitions. Each objective has a type that selects its handlers, and a list
        /// of platform-backed steps.
        /// </summary>
        [SerializeField]
        private Achievements achievements;
        /// <summary>
        /// Assigned in Init and again in UpdateAchivementsFromStore.
        /// </summary>
        private SaveService saveService;

        /// <summary>
        /// Fetches the save service itself, so it does not depend on Init having run. It does
        /// nothing for unauthenticated users. The store list arrives asynchronously, and each
        /// objective is then reconciled through a fresh AchievementData that is not subscribed to
        /// any game event.
        /// </summary>
        public void UpdateAchivementsFromStore()
        {
            Kilogger.Info("ACHIEVEMENTS :: UPDATE FROM STORE");
            saveService = Services.GetService<SaveService>();

            if (DataManager.Instance.IsUserAuthenticated)
            {
                Social.LoadAchievements(achievementsFromStore =>
                {
                    // Copied into a List because UpdateFromStore searches it with List.Find for
                    // every step.
                    List<IAchievement> achievementsFromStoreList = achievementsFromStore.ToList();

                    Kilogger.Info("ACHIEVEMENTS :: RECEIVED FROM STORE");

                    foreach (Achievements.AchievementObjective objective in achievements.objectives)
                    {
                        AchievementObjectiveSave objectiveSave = saveService.Save.GetAchievementObjectiveSave(objective);

                        AchievementData data = new AchievementData()
                        {
                            save = objectiveSave,
                            objective = objective
                        }
                        ;

                        data.UpdateFromStore(achievementsFromStoreList);
                    }
                });
            }
        }

        /// <summary>
        /// Runs a non-forced completion pass over every objective. Only steps that become completed
        /// during the pass are reported.
        /// </summary>
        public void ReportAchievements()
        {
            Kilogger.Info("ACHIEVEMENTS :: REPORT ALL");

            StartCoroutine(ReportAchievementsCoroutine());
        }

        /// <summary>
        /// Contains no yield before its end, so the whole loop runs during the first step that
        /// StartCoroutine performs.
        /// </summary>
        private IEnumerator ReportAchievementsCoroutine()
        {

            foreach (Achievements.AchievementObjective objective in achievements.objectives)
            {
                AchievementObjectiveSave objectiveSave = saveService.Save.GetAchievementObjectiveSave(objective);

                AchievementData data = new AchievementData()
                {
                    save = objectiveSave,
                    objective = objective
                }
                ;

                data.UpdateCompletion(false);
            }

            yield break;
        }

        /// <summary>
        /// Completed objectives get no event handlers. If any of their steps is still unconfirmed,
        /// they get one forced report pass instead. Every other objective is routed by its
        /// ObjectiveType to the matching Setup*Achievement method. A type with no case gets no
        /// handlers.
        /// </summary>
        private void SetupAchievement(AchievementData achievement)
        {
            if (achievement.IsCompleted)
            {
                if (!achievement.IsReported)
                {
                    achievement.ReportAchievement();
                }
                return;
            }

            switch (achievement.objective.objective)
            {

                case Achievements.ObjectiveType.BestScore:
                    SetupBestScoreAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.CollectFluffies:
                    SetupCollectFluffiesAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.CompleteMissions:
                    SetupCompleteMissionsAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.Deaths:
                    SetupDeathAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.GatherGoldOneGame:
                    SetupGatherGoldOneGameAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.HitIce:
                    SetupHitIceAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.ObstaclesWithoutDiying:
                    SetupHitNoDeathAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.PointWithoutHittingObstacles:
                    SetupPerfectTubeAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.ScorePoints:
                    SetupScorePointsAchievement(achievement);
                    break;
                case Achievements.ObjectiveType.WinGold:
                    SetupGatherGoldAchievement(achievement);
                    break;
                default:
                    break;
            }
        }

        #endregion


        /// <summary>
        /// Picks a new random mission and makes it current. A mission still running at this point
        /// is sent to analytics with completed set to false, using its current objective. Progress
        /// and flags are reset, and the mission's handlers are removed, so SetupMission must be
        /// called to attach handlers for the new mission.
        /// </summary>
        public void NewMission()
        {
            Kilogger.Info("MISSIONMANAGER :: NEW MISSION ");

            if (IsMissionActive)
            {
                var analyticsService = Services.GetService<quarefen.services.analytics.AnalyticsService>();
                analyticsService.SendEvent(new MissionEvent()
                {
                    missionType = currentMission.type.ToString(),
                    missionFrame = currentMission.frame.ToString(),
                    missionObjective = (int)Objective,
                    completed = false
                });
            }

            // This first draw is always replaced inside the loop.
            int missionIndex = UnityEngine.Random.Range(0, missions.missions.Count);

            bool invalidMission = false;

            // Redraws until a mission passes both checks: its type differs from the current
            // mission's, and its unlockScore does not exceed the saved best score. The loop only
            // ends when at least one mission in the pool passes both checks.
            do
            {
                invalidMission = false;
                missionIndex = UnityEngine.Random.Range(0, missions.missions.Count);

                //avoid having two missions in a row of the smae type
                if (currentMission != null && currentMission.type == missions.missions[missionIndex].type)
                {
                    invalidMission = true;
                }

                if (missions.missions[missionIndex].unlockScore > saveService.Save.BestScore)
                {
                    invalidMission = true;
                }

            } while (invalidMission);


            Missions.Mission mission = missions.missions[missionIndex];

            missionSave.id = mission.guid;

            // Reloads the definition by guid and fetches that mission's saved iteration, so its
            // target continues from earlier plays.
            currentMission = missions.missions.Find(m => m.guid == missionSave.id);
            currentIteration = saveService.Save.GetIteration(currentMission);

            missionSave.active = true;

            ResetMission();
        }

        /// <summary>
        /// Hands the in-memory mission save and iteration to the save. After ClearMission, this is
        /// how the new MissionSave object reaches the save.
        /// </summary>
        public void ApplyChanges()
        {
            saveService.Save.SetMission(missionSave);
            saveService.Save.SetIteration(currentIteration);
        }


        /// <summary>
        /// Clears completion, progress and the reward flag, and removes mission handlers. Those
        /// handlers are not attached again here.
        /// </summary>
        private void ResetMission()
        {
            missionSave.complete = false;
            missionSave.progress = 0;
            missionSave.rewarded = false;

            UnSetupMission();
        }

        /// <summary>
        /// Attaches handlers only for a started, incomplete mission with a known definition. It
        /// removes old handlers first, so calling it again does not double-count events. Progress
        /// is then ignored until StartAcknowlegdeProgression runs.
        /// </summary>
        public void SetupMission()
        {

            if (!missionSave.active)
            {
                Kilogger.Info("MISSION MANAGER :: MISSION SETUP :: NO MISSION IS IN PROGRESS");
                return;
            }

            if (missionSave.complete)
            {
                Kilogger.Info("MISSION MANAGER :: MISSION SETUP :: MISSION IS ALREADY COMPLETE");
                return;
            }

            Kilogger.Info("MISSIONMANAGER :: SETUP MISSION ");
            if (currentMission == null)
            {
                Kilogger.Error("MISSION MANAGER :: CURRENT MISSION IS NULL, MISSION MANAGER HAS NOT BEEN CORRECTLY INIT");
                return;
            }

            UnSetupMission();

            switch (currentMission.type)
            {
                case Missions.MissionType.DoPoints:
                    SetupDoPointsMission();
                    break;
                case Missions.MissionType.DoDistance:
                    SetupDoDistanceMission();
                    break;
                case Missions.MissionType.DoRotation:
                    SetupDoRotationMission();
                    break;
                case Missions.MissionType.CollideObstacleWithoutDiying:
                    SetupHitNoDeathMission();
                    break;
                case Missions.MissionType.HitIce:
                    SetupHitIceMission();
                    break;
                case Missions.MissionType.GatherGold:
                    SetupGatherGoldMission();
                    break;
                case Missions.MissionType.TimeOnFire:
                    SetupTimeOnFireMisson();
                    break;
                case Missions.MissionType.BeOnFire:
                    SetupBeOnFireMission();
                    break;
                case Missions.MissionType.PerfectTubePass:
                    SetupPerfectTubeMission();
                    break;
                case Missions.MissionType.AvoidObstacle:
                    SetupAvoidMission(ObstacleType.Obstacle);
                    break;
                case Missions.MissionType.AvoidLaser:
                    SetupAvoidMission(ObstacleType.Laser);
                    break;
                case Missions.MissionType.AvoidFire:
                    SetupAvoidMission(ObstacleType.Fire);
                    break;
                case Missions.MissionType.AvoidSaw:
                    SetupAvoidMission(ObstacleType.Saw);
                    break;
                case Missions.MissionType.AvoidLava:
                    SetupAvoidMission(ObstacleType.Lava);
                    break;
                case Missions.MissionType.AvoidResistance:
                    SetupAvoidMission(ObstacleType.Resistance);
                    break;
                default:
                    break;
            }

            // Set after the handlers are attached, so events raised during setup cannot count.
            missionProgressStarted = false;
        }

        /// <summary>
        /// mission progress start only once the game has started (telling that the missionManager's setup has ended)
        /// </summary>
        public void StartAcknowlegdeProgression()
        {
            // Drops any fractional progress left from earlier play; for example, 12.7 becomes 12.
            missionProgressStarted = true;
            missionSave.progress = Mathf.Floor(missionSave.progress);
        }

        /// <summary>
        /// Nulls every private mission event, including the hooks that have no achievement
        /// counterpart. Achievement events keep their subscribers.
        /// </summary>
        public void UnSetupMission()
        {
            Mission_OnPerfectTubeInternal = null;

            Mission_OnIceHitInternal = null;
            Mission_OnObstacleHitInternal = null;

            Mission_OnGameStartInternal = null;
            Mission_OnGameEndInternal = null;

            OnFireLevelInternal = null;
            OnFluffyRotationInternal = null;

            OnDistanceFallInternal = null;
            Mission_OnPointScoredInternal = null;

            OnTimeSpendOnFireInternal = null;

            Mission_OnGatherGoldInternal = null;

            OnAvoidObstacleInternal = null;
        }

        /// <summary>
        /// Claims the reward for a completed mission and logs it. The analytics event reads
        /// Objective before the iteration is incremented, so it records the target that was just
        /// met. Stamping lastRewardTime starts the cooldown that TimeToNextMission measures. The
        /// CompleteMissions achievement counts at this point, not when the objective is first
        /// reached.
        /// </summary>
        public void SetMissionRewarded()
        {
            var analyticsService = Services.GetService<quarefen.services.analytics.AnalyticsService>();

            // The cast result is used without a null check, so the analytics SessionEvent must be
            // a SessionEvent.
            SessionEvent playerSession = analyticsService.SessionEvent as SessionEvent;
            playerSession.missionsCount++;

            analyticsService.SendEvent(new MissionEvent()
            {
                missionType = currentMission.type.ToString(),
                missionFrame = currentMission.frame.ToString(),
                missionObjective = (int)Objective,
                completed = true
            });

            missionSave.active = false;
            missionSave.rewarded = true;
            currentIteration.iteration++;
            missionSave.lastRewardTime = DateTime.UtcNow.ToBinary();

            OnMissionCompleted();
        }

        /// <summary>
        /// Removes the mission handlers so that later events no longer change progress. It then
        /// sets the state that makes IsComplete true and notifies listeners.
        /// </summary>
        private void MissionCompleted()
        {
            UnSetupMission();

            missionSave.complete = true;
            missionSave.rewarded = false;


            if (OnMissionComplete != null)
            {
                OnMissionComplete();
            }
        }

        /// <summary>
        /// Starts from a fresh MissionSave with no current mission, so IsMissionActive reads false.
        /// The stored save is only replaced once ApplyChanges runs.
        /// </summary>
        public void ClearMission()
        {
            missionSave = new MissionSave();
            currentMission = null;
        }

        /// <summary>
        /// Adds an amount to the current mission's progress and notifies listeners of the new
        /// total. Calls made before StartAcknowlegdeProgression are ignored. For example, with an
        /// objective of 50, a progress of 48 plus 3 gives 51, which completes the mission.
        /// MissionCompleted then removes the handlers, so no further amounts arrive.
        /// </summary>
        private void MissionProgress(float amount)
        {
            if (!missionProgressStarted)
            {
                return;
            }

            missionSave.progress += amount;

            if (OnMissionProgress != null)
            {
                OnMissionProgress(missionSave.progress);
            }

            // Completion is checked against the target of the current iteration. Reaching it
            // exactly is enough, as for achievement steps.
            if (Progession >= Objective)
            {
                MissionCompleted();
            }
        }

        /// <summary>
        /// Zeroes progress and notifies listeners. Frame rules subscribe it to game start and end,
        /// and some missions also subscribe it to failure events.
        /// </summary>
        private void ResetMissionProgress()
        {
            missionSave.progress = 0;
            if (OnResetMissionProgress != null)
            {
                OnResetMissionProgress();
            }
        }


        #region OnGameStart / OnGameEnd
        /// <summary>
        /// Each game hook has a mission half and an achievement half. Only the mission halves are
        /// cleared by UnSetupMission.
        /// </summary>
        private event Action Mission_OnGameStartInternal;
        private event Action Mission_OnGameEndInternal;

        private event Action Achievement_OnGameStartInternal;
        private event Action Achievement_OnGameEndInternal;

        /// <summary>
        /// Runs mission handlers before achievement handlers, so per-game mission progress resets
        /// before achievement counters reset.
        /// </summary>
        public void OnGameStart()
        {
            if (Mission_OnGameStartInternal != null)
            {
                Mission_OnGameStartInternal();
            }

            if (Achievement_OnGameStartInternal != null)
            {
                Achievement_OnGameStartInternal();
            }
        }

        public void OnGameEnd()
        {
            if (Mission_OnGameEndInternal != null)
            {
                Mission_OnGameEndInternal();
            }

            if (Achievement_OnGameEndInternal != null)
            {
                Achievement_OnGameEndInternal();
            }
        }
        #endregion

        #region DOPOINTS / BESTSCORE
        private event Action<float> Mission_OnPointScoredInternal;
        /// <summary>
        /// Achievement subscriber for scored points. It feeds the ScorePoints achievement and the
        /// perfect-tube detector.
        /// </summary>
        private event Action<float> Achievement_OnPointScoredInternal;


        private event Action<float> Mission_OnBestScoreInternal;
        private event Action<float> Achievement_OnBestScoreInternal;

        /// <summary>
        /// Amounts may be fractional. The perfect-tube handlers add them up until they reach a
        /// whole point.
        /// </summary>
        public void OnPointScored(float amount)
        {

            if (Mission_OnPointScoredInternal != null)
            {
                Mission_OnPointScoredInternal(amount);
            }

            if (Achievement_OnPointScoredInternal != null)
            {
                Achievement_OnPointScoredInternal(amount);
            }
        }

        public void OnBestScore(float score)
        {
            if (Mission_OnBestScoreInternal != null)
            {
                Mission_OnBestScoreInternal(score);
            }

            if (Achievement_OnBestScoreInternal != null)
            {
                Achievement_OnBestScoreInternal(score);
            }
        }

        /// <summary>
        /// Each scored amount counts toward the mission. InARow and OneGame reset progress at both
        /// the start and end of a game, so the target must be reached within a single game.
        /// MultiGame keeps progress across games.
        /// </summary>
        private void SetupDoPointsMission()
        {
            Mission_OnPointScoredInternal += amount => MissionProgress(amount);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds scored points across games with no reset, so the achievement tracks a lifetime
        /// total.
        /// </summary>
        private void SetupScorePointsAchievement(AchievementData data)
        {
            Achievement_OnPointScoredInternal += amount =>
            {
                data.save.progress += amount;
                data.UpdateCompletion(false);
            };
        }

        /// <summary>
        /// Replaces progress with the reported score rather than adding to it, so the steps compare
        /// against the single best value.
        /// </summary>
        private void SetupBestScoreAchievement(AchievementData data)
        {
            Achievement_OnBestScoreInternal += score =>
            {
                data.save.progress = score;
                data.UpdateCompletion(false);
            };
        }

        #region DOROTATION/DODISTANCE
        private event Action<float> OnDistanceFallInternal;
        private event Action<float> OnFluffyRotationInternal;

        public void OnDistanceFall(float distance)
        {
            if (OnDistanceFallInternal != null)
            {
                OnDistanceFallInternal(distance);
            }
        }

        /// <summary>
        /// Fallen distance counts toward the mission, with the same per-game reset for InARow and
        /// OneGame as in the points mission.
        /// </summary>
        private void SetupDoDistanceMission()
        {
            OnDistanceFallInternal += distance => MissionProgress(distance);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region DOROTATION
        public void OnFluffyRotation(float rotation)
        {
            if (OnFluffyRotationInternal != null)
            {
                OnFluffyRotationInternal(rotation);
            }
        }

        /// <summary>
        /// Minimum rotation that the rotation mission counts. It is set in the inspector.
        /// </summary>
        [Header("Rotation")]
        [SerializeField]
        private float rotationFloor;

        /// <summary>
        /// Rotations below rotationFloor never add progress. With InARow, a below-floor rotation
        /// also wipes progress. For example, with a floor of 360, a rotation of 400 adds 400, while
        /// a rotation of 200 resets progress to 0. OneGame only resets at game start and end.
        /// </summary>
        private void SetupDoRotationMission()
        {
            OnFluffyRotationInternal += rotation =>
            {
                if (rotation >= rotationFloor)
                {
                    MissionProgress(rotation);
                }
            };

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                    OnFluffyRotationInternal += rotation =>
                        {
                            if (rotation < rotationFloor)
                            {
                                ResetMissionProgress();
                            }
                        };

                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }
        #endregion
        #endregion

        #region COLLIDE OBSTACLES NO DEATH

        public void OnObstacleHit()
        {
            if (Mission_OnObstacleHitInternal != null)
            {
                Mission_OnObstacleHitInternal();
            }

            if (Achievement_OnObstacleHitInternal != null)
            {
                Achievement_OnObstacleHitInternal();
            }
        }

        private event Action Mission_OnObstacleHitInternal;

        private event Action Achievement_OnObstacleHitInternal;

        /// <summary>
        /// Each obstacle hit adds 1, reset per game for InARow and OneGame.
        /// </summary>
        private void SetupHitNoDeathMission()
        {
            Mission_OnObstacleHitInternal += () => MissionProgress(1);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts obstacle hits within one game. Progress returns to 0 at game start and end, so a
        /// step is reached only if its target is hit within a single game.
        /// </summary>
        private void SetupHitNoDeathAchievement(AchievementData data)
        {
            Achievement_OnObstacleHitInternal += () =>
            {
                data.save.progress++;
                data.UpdateCompletion(false);
            };

            Achievement_OnGameStartInternal += () => data.save.progress = 0;
            Achievement_OnGameEndInternal += () => data.save.progress = 0;
        }
        #endregion

        #region HIT ICE
        public void OnHitIce()
        {
            if (Mission_OnIceHitInternal != null)
            {
                Mission_OnIceHitInternal();
            }

            if (Achievement_OnIceHitInternal != null)
            {
                Achievement_OnIceHitInternal();
            }
        }

        private event Action Mission_OnIceHitInternal;

        private event Action Achievement_OnIceHitInternal;

        /// <summary>
        /// Each ice hit adds 1 toward the mission, with the usual per-game reset for InARow and
        /// OneGame.
        /// </summary>
        private void SetupHitIceMission()
        {
            Mission_OnIceHitInternal += () => MissionProgress(1);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts ice hits per game, zeroed at game start and end like the obstacle-hit
        /// achievement.
        /// </summary>
        private void SetupHitIceAchievement(AchievementData data)
        {
            Achievement_OnIceHitInternal += () =>
            {
                data.save.progress++;
                data.UpdateCompletion(false);
            };

            Achievement_OnGameStartInternal += () => data.save.progress = 0;
            Achievement_OnGameEndInternal += () => data.save.progress = 0;

        }
        #endregion

        #region GATHER GOLD
        public void OnGatherGold()
        {
            if (Mission_OnGatherGoldInternal != null)
            {
                Mission_OnGatherGoldInternal();
            }

            if (Achievement_OnGatherGoldInternal != null)
            {
                Achievement_OnGatherGoldInternal();
            }
        }

        /// <summary>
        /// Feeds only the cumulative WinGold achievement; no mission listens to it.
        /// </summary>
        public void OnWinGold(int amount)
        {
            if (Achievement_OnWinGoldInternal != null)
            {
                Achievement_OnWinGoldInternal(amount);
            }
        }

        private event Action Mission_OnGatherGoldInternal;
        private event Action Achievement_OnGatherGoldInternal;
        private event Action<int> Achievement_OnWinGoldInternal;

        /// <summary>
        /// Each gather event adds 1 to the mission, with per-game reset for InARow and OneGame.
        /// </summary>
        private void SetupGatherGoldMission()
        {
            Mission_OnGatherGoldInternal += () => MissionProgress(1);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts gather events within the current game, reset at its start and end.
        /// </summary>
        private void SetupGatherGoldOneGameAchievement(AchievementData data)
        {
            Achievement_OnGatherGoldInternal += () =>
            {
                data.save.progress++;
                data.UpdateCompletion(false);
            };

            Achievement_OnGameStartInternal += () => data.save.progress = 0;
            Achievement_OnGameEndInternal += () => data.save.progress = 0;
        }

        /// <summary>
        /// Adds won gold across games without any reset.
        /// </summary>
        private void SetupGatherGoldAchievement(AchievementData data)
        {
            Achievement_OnWinGoldInternal += i =>
                {
                    data.save.progress += i;
                    data.UpdateCompletion(false);
                };
        }

        #endregion

        #region TIME ON FIRE
        public void OnTimeSpentOnFire(float time)
        {
            if (OnTimeSpendOnFireInternal != null)
            {
                OnTimeSpendOnFireInternal(time);
            }
        }

        private event Action<float> OnTimeSpendOnFireInternal;

        /// <summary>
        /// Adds reported time to the mission. InARow and OneGame reset at game start and end.
        /// </summary>
        private void SetupTimeOnFireMisson()
        {
            OnTimeSpendOnFireInternal += time => MissionProgress(time);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region BE ON FIRE
        public void OnFireLevel()
        {
            if (OnFireLevelInternal != null)
            {
                OnFireLevelInternal();
            }
        }

        private event Action OnFireLevelInternal;

        /// <summary>
        /// Each fire-level event adds 1 to the mission, reset per game for InARow and OneGame.
        /// </summary>
        private void SetupBeOnFireMission()
        {
            OnFireLevelInternal += () => MissionProgress(1);

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region PERFECT TUBE
        private event Action Mission_OnPerfectTubeInternal;
        private event Action Achievement_OnPerfectTubeInternal;

        /// <summary>
        /// Raised by the point-scored handler when a whole point passes with no obstacle hit.
        /// </summary>
        private void Mission_OnPerfectTube()
        {
            if (Mission_OnPerfectTubeInternal != null)
            {
                Mission_OnPerfectTubeInternal();
            }
        }

        private void Achievement_OnPerfectTube()
        {
            if (Achievement_OnPerfectTubeInternal != null)
            {
                Achievement_OnPerfectTubeInternal();
            }
        }

        /// <summary>
        /// Detects a perfect pass by adding scored amounts until they reach 1. The pass counts only
        /// if no obstacle was hit since the previous whole point. For example, 0.5 and 0.5 with no
        /// hit in between count as one pass, while a hit in between means none. With InARow, a hit
        /// also wipes progress, and the case then continues into OneGame's per-game reset.
        /// </summary>
        private void SetupPerfectTubeMission()
        {
            Mission_OnPerfectTubeInternal += () => { MissionProgress(1); };
            Mission_OnObstacleHitInternal += () => hit = true;
            Mission_OnPointScoredInternal += amount =>
                {
                    mission_WholePoint += amount;
                    if (mission_WholePoint >= 1)
                    {
                        if (!hit)
                        {
                            Mission_OnPerfectTube();
                        }
                        hit = false;
                        mission_WholePoint = 0;
                    }
                };

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                    Mission_OnObstacleHitInternal += ResetMissionProgress;
                    goto case Missions.MissionFrame.OneGame;
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shared by the mission and achievement detectors. OnPointScored runs the mission handler
        /// first, so whichever accumulator reaches 1 first clears the flag for both.
        /// </summary>
        private bool hit;
        private float mission_WholePoint;
        private float achievement_WholePoint;

        /// <summary>
        /// Uses its own accumulator to count perfect passes. Any obstacle hit, and game start or
        /// end, zero progress, so only consecutive perfect passes within one game count. Within
        /// OnObstacleHit, the flag is raised before progress is zeroed.
        /// </summary>
        private void SetupPerfectTubeAchievement(AchievementData data)
        {
            Achievement_OnPerfectTubeInternal += () =>
            {
                data.save.progress++;
                data.UpdateCompletion(false);
            };


            Achievement_OnObstacleHitInternal += () => hit = true;

            Achievement_OnPointScoredInternal += amount =>
                {
                    achievement_WholePoint += amount;
                    if (achievement_WholePoint >= 1)
                    {
                        if (!hit)
                        {
                            Achievement_OnPerfectTube();
                        }
                        hit = false;
                        achievement_WholePoint = 0;
                    }
                };

            Achievement_OnObstacleHitInternal += () => data.save.progress = 0;
            Achievement_OnGameEndInternal += () => data.save.progress = 0;
            Achievement_OnGameStartInternal += () => data.save.progress = 0;
        }
        #endregion

        #region AVOID OBSTACLE
        public void OnAvoidObstacle(ObstacleType type)
        {
            if (OnAvoidObstacleInternal != null)
            {
                OnAvoidObstacleInternal(type);
            }
        }

        private event Action<ObstacleType> OnAvoidObstacleInternal;

        /// <summary>
        /// Counts only avoid events whose type equals the type captured here; other obstacle types
        /// are ignored.
        /// </summary>
        private void SetupAvoidMission(ObstacleType obstacleType)
        {
            OnAvoidObstacleInternal += obstacle =>
                {
                    if (obstacle == obstacleType)
                    {
                        MissionProgress(1);
                    }
                };

            switch (currentMission.frame)
            {
                case Missions.MissionFrame.InARow:
                case Missions.MissionFrame.OneGame:
                    Mission_OnGameEndInternal += ResetMissionProgress;
                    Mission_OnGameStartInternal += ResetMissionProgress;
                    break;
                case Missions.MissionFrame.MultiGame:
                    break;
                default:
                    break;
            }
        }
        #endregion
        #endregion

        #region achievements only
        #region COLLECT FLUFFIES

        /// <summary>
        /// Carries +1 or -1 as skins are won or removed.
        /// </summary>
        private event Action<int> Achievement_OnSkinCountChanged;

        public void OnWinSkin()
        {
            if (Achievement_OnSkinCountChanged != null)
            {
                Achievement_OnSkinCountChanged(1);
            }
        }

        public void OnRemoveSkin()
        {
            if (Achievement_OnSkinCountChanged != null)
            {
                Achievement_OnSkinCountChanged(-1);
            }
        }

        /// <summary>
        /// Follows the skin count up and down and forces a report, so the platform receives the
        /// updated percentage. A removal lowers progress but does not clear a step already marked
        /// completed.
        /// </summary>
        private void SetupCollectFluffiesAchievement(AchievementData data)
        {
            Achievement_OnSkinCountChanged += i =>
            {
                data.save.progress += i;
                data.UpdateCompletion(true);
            };
        }
        #endregion

        #region COMPLETE MISSIONS / TIME CAPSULES

        private event Action Achievement_OnMissionComplete;

        /// <summary>
        /// Raised from SetMissionRewarded, so it counts claimed missions rather than merely
        /// completed ones.
        /// </summary>
        public void OnMissionCompleted()
        {
            if (Achievement_OnMissionComplete != null)
            {
                Achievement_OnMissionComplete();
            }
        }
        /// <summary>
        /// Each claimed mission adds 1, with a forced report so partial steps reach the platform
        /// too.
        /// </summary>
        private void SetupCompleteMissionsAchievement(AchievementData data)
        {
            Achievement_OnMissionComplete += () =>
                {
                    data.save.progress++;
                    data.UpdateCompletion(true);
                };
        }


        #endregion

        #region DIE DIFFERENT WAY
        public enum DeathType { Collision = 0, Laser = 1, Fire = 2, Slice = 4, Lava = 5, Resistance = 6 };

        private event Action<DeathType> Achievement_OnFluffyDeathInternal;

        public void OnDeath(DeathType type)
        {
            if (Achievement_OnFluffyDeathInternal != null)
            {
                Achievement_OnFluffyDeathInternal(type);
            }
        }

        /// <summary>
        /// Records each distinct death type in the global save, and sets progress to the number of
        /// distinct types seen. For example, Laser, Laser, Fire gives 2. A repeated type changes
        /// nothing and triggers no report.
        /// </summary>
        private void SetupDeathAchievement(AchievementData data)
        {
            Achievement_OnFluffyDeathInternal += type =>
            {
                var saveDeaths = saveService.Save.GlobalAchievementsObjectivesSave;

                if (!saveDeaths.deaths.Contains(type))
                {
                    saveDeaths.deaths.Add(type);
                    data.save.progress = saveDeaths.deaths.Count;
                    data.UpdateCompletion(true);
                }
            };
        }

        #endregion
        #endregion

        #region debug menu
        /// <summary>
        /// Loads achievement descriptions asynchronously into achievementsDescriptions.
        /// </summary>
        public void RetrieveAchievements()
        {
            Social.LoadAchievementDescriptions(RetrieveAchievementsCallback);
        }

        IAchievementDescription[] achievementsDescriptions;

        private void RetrieveAchievementsCallback(IAchievementDescription[] descriptions)
        {
            achievementsDescriptions = descriptions;
        }

        /// <summary>
        /// Searches the loaded descriptions linearly and returns the title of the first matching
        /// id, or a fixed text when no id matches. The array stays null until the
        /// RetrieveAchievements callback has run.
        /// </summary>
        private string GetAchievementName(string id)
        {
            foreach (IAchievementDescription description in achievementsDescriptions)
            {
                if (description.id == id)
                {
                    return description.title;
                }
            }

            return "achievement name not found";
        }

        #endregion


    }
}
