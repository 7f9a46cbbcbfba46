/*
 * Drives the menu shown at the end of a run: it picks which big buttons to offer and runs the
 * daily reward, mission reward and rewarded-ad flows behind them. Each show bumps a static display
 * counter, fills a fresh EndScreenParams from save, mission, reward and ad state, and hands it to
 * BuildScreen. BuildScreen walks a fixed priority list and sets up a main button and, in most
 * cases, a secondary one before a coroutine scales them in. Most reward and ad flows end by
 * changing flags on that same parameters object, setting shortShow and calling BuildScreen again,
 * often through OnRewardUsed, so the screen reshapes without hiding. One pending pointcutEvent
 * holds the ad offer on screen; it is sent and cleared when the screen is rebuilt, when the player
 * leaves, or when that ad finishes or is skipped.
 */
using System;
using System.Collections;
using quarefen.core;
using quarefen.talvetia.commons;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.luckcards;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.notifications;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.services.save;
using quarefen.tools.networking;
using telvivik.fluffyfall.gatcha;
using telvivik.fluffyfall.rainbowday;
using quarefen.services.analytics;
using quarefen.core.remote;
using telvivik.fluffyfall.remote;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// Overrides DoShow and DoHide from HideableUI; the inherited group is switched off during most
    /// reward and ad flows and switched back on before the screen is rebuilt.
    /// </summary>
    public class EndMenuController : HideableUI
    {
        /// <summary>
        /// Per-show decision state. A new instance is made on every DoShow, so flags set by an
        /// action flow only steer rebuilds within that same show. newMissionUnlocked,
        /// dailyRewardConsumed and missionRewardUnlocked are one-shot: the BuildScreen branch that
        /// reads them resets them.
        /// </summary>
        private class EndScreenParams
        {
            /// <summary>
            /// Copied from dailyReward.IsAvailable when the show starts; set false once a non-FTUE
            /// spin reward has been handled, so the rebuild stops offering it.
            /// </summary>
            public bool dailyRewardAvailable;
            /// <summary>
            /// Set true after a non-FTUE spin is fully handled; the next BuildScreen, if no earlier
            /// branch wins, shows the countdown to the next daily reward and clears it.
            /// </summary>
            public bool dailyRewardConsumed;
            /// <summary>
            /// Refreshed on every BuildScreen from CanUnlockNewMission; UnlockMission clears it
            /// after making the mission.
            /// </summary>
            public bool newMissionAvailable;
            /// <summary>
            /// Set by UnlockMission and by a finished new-mission ad; read once by BuildScreen to
            /// show the new mission's progress.
            /// </summary>
            public bool newMissionUnlocked;

            /// <summary>
            /// True while the current mission is complete and its reward not yet collected;
            /// UseMissionReward clears it.
            /// </summary>
            public bool missionRewardAvailable;
            /// <summary>
            /// Set after the mission reward is collected, so the rebuild offers a new mission by ad
            /// or a countdown to the next mission.
            /// </summary>
            public bool missionRewardUnlocked;

            /// <summary>
            /// FTUE flags are computed only in GetEndScreenParameters; later, only
            /// ftueRewardAvailable and ftueGatchaAvailable are changed, by the FTUE spin callback.
            /// </summary>
            public bool ftueRetry;
            public bool ftueRewardAvailable;
            public bool ftueGatchaAvailable;
            public bool ftueFirstMission;

            /// <summary>
            /// Set when the earn-gold ad flow ends in any way, including a skip or no connection;
            /// from then on BuildScreen goes straight to ShowInfoButtons for the rest of this show.
            /// </summary>
            public bool goldAdWatched;
            /// <summary>
            /// This flag and the two mission ad flags below are re-queried from AdsManager at the
            /// start of every BuildScreen, not only when the show starts.
            /// </summary>
            public bool goldAdAvailable;
            public bool replaceMissionAdAvailable;
            public bool newMissionAdAvailable;

            /// <summary>
            /// When true, ShowButtonsCouroutine skips buttonStartAnimationDelay; every flow that
            /// rebuilds the screen after an action sets it.
            /// </summary>
            public bool shortShow;

            /// <summary>
            /// Kind of the chosen main button. AlternateSecondaryButton picks the secondary button
            /// from it, so it must be set before that call.
            /// </summary>
            public MainButtonType mainButton;
        }

        /// <summary>
        /// Only used to pick the secondary button's content in AlternateSecondaryButton.
        /// </summary>
        private enum MainButtonType
        {
            Gatcha = 0,
            DailyReward,
            Mission,
            RewardedAd
        }

        /// <summary>
        /// Animator bool parameter, hashed once; DoShow sets it true and DoHide sets it false.
        /// </summary>
        private static readonly int MENU_IN = Animator.StringToHash("isIN");

        /// <summary>
        /// Key passed to RewardsManager.GetReward in Start to fetch the daily reward.
        /// </summary>
        private static string DAILY_REWARD = "DAILY";

        /// <summary>
        /// Replaced by GetEndScreenParameters on every show and null until the first one.
        /// </summary>
        private EndScreenParams parameters;

        [Header("Animation")]
        [SerializeField] private Animator endMenuAnimator;
        /// <summary>
        /// Duration in seconds of each DOScale tween that grows a button from flat to full size.
        /// </summary>
        [SerializeField] [Range(0f, 3f)] private float buttonAnimationTime;
        /// <summary>
        /// Seconds waited before the first buttons grow; skipped when parameters.shortShow is set.
        /// </summary>
        [SerializeField] [Range(0f, 3f)] private float buttonStartAnimationDelay;
        /// <summary>
        /// Seconds between growing the main buttons and growing the secondary buttons.
        /// </summary>
        [SerializeField] [Range(0f, 3f)] private float secondaryButtonDelay;

        [Header("Buttons Config")]
        [SerializeField] private BigButton.BigButtonData dailyRewardButtonData;
        [SerializeField] private BigButton.BigButtonData EarnGoldButtonData;
        [SerializeField] private BigButton.BigButtonData gatchaButton;
        [SerializeField] private BigButton.BigButtonData gatchaRainbowButton;
        [SerializeField] private BigButton.BigButtonData timeToReward;
        [SerializeField] private BigButton.BigButtonData goldToGatcha;

        [Header("Missions Buttons Config")]
        [SerializeField] private BigButton.BigButtonData missionCompletionStatus;
        [SerializeField] private BigButton.BigButtonData switchMissionButton;
        [SerializeField] private BigButton.BigButtonData missionCompleteButton;
        [SerializeField] private BigButton.BigButtonData mewMissionButton;
        [SerializeField] private BigButton.BigButtonData timeToMissionButton;

        [Header("Masks")]
        [SerializeField] private GameObject ReplayBlockingMask;
        [SerializeField] private GameObject ReplayBlockingMaskHand;
        [SerializeField] private GameObject SpinBlockingMask;
        [SerializeField] private GameObject SpinBlockingMaskHand;
        [SerializeField] private GameObject GatchaBlockingMask;
        [SerializeField] private GameObject GatchaBlockingMaskHand;

        [Header("Always on Buttons ")]
        [SerializeField] private Button playAgainButton;
        /// <summary>
        /// Activated on every DoShow and wired once in Start, like the replay and back buttons.
        /// </summary>
        [SerializeField] private Button LeaderboardButton;
        [SerializeField] private Button backButton;
        /// <summary>
        /// Four big buttons share the screen: main and secondary slots for general content, plus
        /// separate main and secondary slots for mission progress. BuildScreen hides all four
        /// first, and the coroutine animates whichever are active.
        /// </summary>
        [SerializeField] private BigButton mainBigButton;
        [SerializeField] private BigButton secondaryBigButton;
        [SerializeField] private BigButton mainMissionBigButton;
        [SerializeField] private BigButton secondaryMissionBigButton;

        /// <summary>
        /// The popup template below is cloned under this transform after an end-game interstitial
        /// plays; its close callback continues the interrupted action whether or not something was
        /// purchased.
        /// </summary>
        [Header("NoAdsPopup")]
        [SerializeField] private AdsPopup noAdsPopupTemplate;

        /// <summary>
        /// Fetched with DAILY_REWARD in Start; its IsAvailable, AvailabilityTime and Save feed the
        /// daily reward buttons and countdown.
        /// </summary>
        private Reward dailyReward;

        /// <summary>
        /// At most one pending ad-offer analytics event. It is set when an ad button is set up,
        /// then sent and cleared by the next BuildScreen, PlayAgain, BackToMenu or the ad's own
        /// result. Ad results first mark it triggered, and skipped or not.
        /// </summary>
        private PointcutEvent pointcutEvent;

        private SaveService saveService;
        /// <summary>
        /// Static, so it counts shows across instances and is never reset here. DoShow increments
        /// it before the parameters are read, so the first show sees 1. Its parity and its
        /// remainder by three rotate which offers appear.
        /// </summary>
        private static int DISPLAY_COUNT = 0;
        /// <summary>
        /// Static counter bumped on every AlternateSecondaryButton call; its parity alternates the
        /// secondary button for Mission and RewardedAd main buttons.
        /// </summary>
        private static int SECONDARY_DISPLAY_COUNT = 0;

        /// <summary>
        /// Resolves the save service and the daily reward, which later methods rely on, then wires
        /// the three always-on buttons once.
        /// </summary>
        void Start()
        {
            saveService = Services.GetService<SaveService>();
            dailyReward = RewardsManager.Instance.GetReward(DAILY_REWARD);

            // Common Always on buttons
            playAgainButton.onClick.AddListener(() => { PlayAgain(); });
            // Switches the audio state back to Main before BackToMenu starts the interstitial and
            // the quit.
            backButton.onClick.AddListener(() => { AudioManager.Instance.CurrentState = AudioManager.GameStates.Main; BackToMenu(); });
            LeaderboardButton.onClick.AddListener(() =>
            {
                // If the user is signed in, the leaderboard opens at once. Otherwise sign-in is
                // requested first, and the leaderboard opens only on success; a failure does
                // nothing.
                if (DataManager.Instance.IsUserAuthenticated)
                {
                    Social.ShowLeaderboardUI();
                }
                else
                {
                    DataManager.Instance.UserRequestedAuthentication((bool success, string msg) =>
                    {
                        if (success)
                        {
                            Social.ShowLeaderboardUI();
                        }
                    });
                }
            }); 
        }

        /// <summary>
        /// Runs on every show of the menu and rebuilds its content from scratch.
        /// </summary>
        protected override void DoShow()
        {
            // Incremented before GetEndScreenParameters, so the FTUE check and the rotations in
            // BuildScreen see this show's number.
            DISPLAY_COUNT++;

            // Makes the score visible again; the FTUE daily reward path hides it.
            UIManager.Instance.GameUI.SetScoreShown();

            // Animates
            endMenuAnimator.SetBool(MENU_IN, true);

            // The leaderboard button is shown on every show, like replay and back.
            LeaderboardButton.gameObject.SetActive(true);

            // Init dynamic scene elemtents
            GetEndScreenParameters();
            // Must follow GetEndScreenParameters, because BuildScreen reads and writes the fresh
            // parameters object.
            BuildScreen();

        }

        //******************************** Menu Content Main Logic ***************************************//
        private void GetEndScreenParameters()
        {
            // Starts from a new object, so flags from the previous show never carry over and the
            // one-shot flags begin false.
            parameters = new EndScreenParams();
            parameters.dailyRewardAvailable = dailyReward.IsAvailable;
            parameters.dailyRewardConsumed = false;
            // Under FirstGame this is the exact negation of ftueRewardAvailable, so exactly one of
            // the two is true. The first shows with a best score of 10 or less only offer a retry.
            // Once the score passes 10, or on the second show, the spin is offered.
            parameters.ftueRetry = saveService.Global.content.FTUEStep == GlobalData.FTUEStep.FirstGame && !(saveService.Save.BestScore > 10 || DISPLAY_COUNT >= 2 );
            parameters.ftueFirstMission = !saveService.Global.content.firstMissionCollected && MissionsAndAchievementsManager.Instance.IsComplete;
            parameters.ftueRewardAvailable = saveService.Global.content.FTUEStep == GlobalData.FTUEStep.FirstGame && (saveService.Save.BestScore > 10 || DISPLAY_COUNT >= 2);
            // True only after the FTUE spin has been collected and the player can afford a gatcha;
            // OnLuckySpinCompleteFTUE recomputes it from gold after the spin.
            parameters.ftueGatchaAvailable = saveService.Global.content.FTUEStep == GlobalData.FTUEStep.DailyRewardCollected && saveService.Save.Gold >= GatchaManager.GATCHA_COST;
            // A completed mission whose reward has not been collected; UseMissionReward clears it
            // once it is collected.
            parameters.missionRewardAvailable = MissionsAndAchievementsManager.Instance.IsComplete;
            parameters.missionRewardUnlocked = false;
            parameters.newMissionUnlocked = false;

        }

        //**************************** Builds a screen depending on game progress ********************************//
        private void BuildScreen()
        {
            // A pending event here is the offer from the previous build that was not acted on. It
            // is sent before the button setups below can overwrite pointcutEvent with a new offer.
            if (pointcutEvent != null)
            {
                Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
            }

            pointcutEvent = null;

            // Initial setup
            ReplayBlockingMask.SetActive(false);
            // Clears every FTUE mask and hides all four big buttons, so each branch below only
            // switches on what it needs.
            ReplayBlockingMaskHand.SetActive(false);

            GatchaBlockingMask.SetActive(false);
            GatchaBlockingMaskHand.SetActive(false);

            SpinBlockingMask.SetActive(false);
            SpinBlockingMaskHand.SetActive(false);

            mainBigButton.gameObject.SetActive(false);
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);



            // Ads availability
            parameters.newMissionAvailable = MissionsAndAchievementsManager.Instance.CanUnlockNewMission;
            // Ad availability is queried on every rebuild, so a return from an ad flow sees fresh
            // values.
            parameters.newMissionAdAvailable = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.endgame_new_mission);
            parameters.goldAdAvailable = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.endgame_earn_gold);
            parameters.replaceMissionAdAvailable = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.endgame_replace_mission);

            // Stops countdown coroutines and any unfinished show animation from the previous
            // build; otherwise an old countdown would keep writing to a button that now holds
            // other content.
            StopAllCoroutines();
            // Re-enables the back button, which the reward and ad flows turn off while they run.
            UIManager.Instance.canBackButton = true;

            // First show logic
            // Reward available and not showed.
            if (parameters.ftueRewardAvailable)
            {
                // The branches below form a priority list: the first true condition builds the
                // screen and returns. FTUE steps come first, then the daily reward, the mission
                // reward, new missions and the post-action follow-ups, and last the rotating ad
                // and info offers.
                FTUEDailyReward();
                return;
            }
            // if not first score and
            if (parameters.ftueRetry)
            {
                // Retry only shows the mask and hand over the replay button; no big button is
                // switched on.
                FTUERetry();
                return;
            }
            // Just after normal availability reward
            if (parameters.ftueGatchaAvailable)
            {
                FTUEGatchaButton();
                return;
            }


            // IF reward not showed, need to show 1
            if (parameters.dailyRewardAvailable)
            {
                // A ready daily reward takes the screen alone, with no secondary button.
                ShowButtonsWithDailyReward();
                return;
            }



            // Rest of the surprises

            if (parameters.missionRewardAvailable)
            {
                // An uncollected mission reward also stands alone, on mainBigButton.
                ShowMissionReward();
                return;
            }
            // When a new mission can be unlocked, it is created here without an ad, and its
            // progress is then shown with the new flag set.
            if(parameters.newMissionAvailable)
            {
                // UnlockMission also sets newMissionUnlocked. Because this branch returns, that
                // flag stays set for a later rebuild in the same show, where the next branch shows
                // the progress again and clears it, if no earlier branch applies.
                UnlockMission();
                SetupMissionProgressButton(mainMissionBigButton, true);
                parameters.mainButton = MainButtonType.Mission;
                AlternateSecondaryButton();
                StartCoroutine(ShowButtonsCouroutine());
                return;
            }


            // Reached after UnlockMission or a finished new-mission ad; shows the progress flagged
            // as new and clears the flag, so this happens once.
            if (parameters.newMissionUnlocked)
            {
                parameters.newMissionUnlocked = false;
                SetupMissionProgressButton(mainMissionBigButton, true);
                parameters.mainButton = MainButtonType.Mission;
                AlternateSecondaryButton();
                StartCoroutine(ShowButtonsCouroutine());
                return;
            }
            //   if reward collected
            if (parameters.dailyRewardConsumed)
            {
                // One-shot: after a spin is handled, the next build shows the countdown to the
                // next daily reward.
                parameters.dailyRewardConsumed = false;

                parameters.mainButton = MainButtonType.DailyReward;
                SetupTimeToRewardButton(mainBigButton);
                AlternateSecondaryButton();
                StartCoroutine(ShowButtonsCouroutine());
                return;
            }

            //   if normal reward mission
            if (parameters.missionRewardUnlocked)
            {

                // One-shot follow-up to collecting the mission reward. If a new-mission ad is
                // ready, the main slot offers it and the secondary slot counts down to the next
                // free mission; otherwise the countdown takes the main slot.
                parameters.missionRewardUnlocked = false;
                parameters.mainButton = MainButtonType.Mission;
                if (parameters.newMissionAdAvailable)
                {
                    SetupNewMissionButton(mainBigButton);
                    SetupTimeToMissionButton(secondaryBigButton);
                }
                else
                {
                    SetupTimeToMissionButton(mainBigButton);
                    AlternateSecondaryButton();
                }
                StartCoroutine(ShowButtonsCouroutine());
                return;
            }

            //   if gold ad available
            if (parameters.goldAdWatched)
            {
                // Once the earn-gold ad flow has ended in any way, ad offers are skipped for the
                // rest of this show.
                ShowInfoButtons();
            }
            else if (DISPLAY_COUNT % 2 == 1 && parameters.goldAdAvailable)
            {
                // Odd shows (1, 3, 5…) offer the earn-gold ad when it is available. Even shows
                // offer the mission ads only when both mission placements are available. Example:
                // on show 4 with only the new-mission ad ready, the info buttons are shown
                // instead.
                ShowButtonsWithAd();
            }
            else if (DISPLAY_COUNT % 2 == 0 && parameters.replaceMissionAdAvailable && parameters.newMissionAdAvailable)
            {
                ShowMissionButtons();
            }
            else
            {
                // Fallback whenever the rotation's ad is not available.
                ShowInfoButtons();
            }
        }

        // FTUE
        private void FTUERetry()
        {
            // Only the mask and hand over the replay button are shown, so the player is steered
            // into another game.
            ReplayBlockingMask.SetActive(true);
            ReplayBlockingMaskHand.SetActive(true);
        }

        // FTUE
        private void FTUEGatchaButton()
        {
            // Sets up the main button like SetupGatchaButton but without the interstitial; the
            // click opens the FTUE gatcha.
            mainBigButton.gameObject.SetActive(true);
            // The rainbow variant's data is used whenever RainbowDayManager reports a rainbow day.
            BigButton.BigButtonData buttonData = RainbowDayManager.Instance.IsRainbowDay ? gatchaRainbowButton : gatchaButton;
            buttonData.mainText = DataManager.Instance.Translation[buttonData.mainText];
            buttonData.subText = DataManager.Instance.Translation[buttonData.subText];
            mainBigButton.SetData(buttonData, () =>
            {
                ApplicationManager.Instance.OpenFTUEGatcha();
            });

            // Masks the screen around the gatcha button; the big button is still animated in by
            // the coroutine.
            GatchaBlockingMask.SetActive(true);
            GatchaBlockingMaskHand.SetActive(true);
            StartCoroutine(ShowButtonsCouroutine());
        }

        // FTUE
        private void FTUEDailyReward()
        {
            // Only the main button is used; BuildScreen has already hidden the secondary one, and
            // it is hidden again here.
            secondaryBigButton.gameObject.SetActive(false);
            mainBigButton.gameObject.SetActive(true);
            BigButton.BigButtonData buttonData = dailyRewardButtonData;
            buttonData.mainText = DataManager.Instance.Translation[buttonData.mainText];
            buttonData.subText = DataManager.Instance.Translation[buttonData.subText];
            mainBigButton.SetData(buttonData, () =>
            {
                UseFTUEDailyReward();
            });

            // Hides the score for this step; DoShow turns it back on at the next show.
            UIManager.Instance.GameUI.SetScoreHiddenFTUE();

            // Masks the screen around the spin button, with its hand.
            SpinBlockingMask.SetActive(true);
            SpinBlockingMaskHand.SetActive(true);

            StartCoroutine(ShowButtonsCouroutine());
        }

        // FTUE
        private void UseFTUEDailyReward()
        {
            // FTUE counterpart of UseDailyReward: hides the other slots, consumes the reward,
            // stores its save data and opens the lucky spin in FTUE mode.
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);


            // Blocks input on the inherited group until OnLuckySpinCompleteFTUE turns it back on.
            group.interactable = false;
            // dailyReward.Save is copied after Use, so whatever Use changes is included in the
            // stored reward save.
            dailyReward.Use();

            saveService.Save.SetRewardSave(dailyReward.Save);
            // Back stays blocked until BuildScreen re-enables it after the spin.
            UIManager.Instance.canBackButton = false;
            // The spin takes two callbacks: OnSpinRewardSetFTUE runs when the result is fixed and
            // stores the gold; OnLuckySpinCompleteFTUE runs when the spin finishes, then shows the
            // result and rebuilds.
            UIManager.Instance.LuckySpin.Show(OnLuckySpinCompleteFTUE, OnSpinRewardSetFTUE, true);
        }

        // FTUE
        private void OnLuckySpinCompleteFTUE(SpinReward spinRward)
        {
            // Shows the won amount with no doubling offer; the callback runs when the player
            // closes it.
            UIManager.Instance.WinReward.Show(spinRward, false, (doubleReward) =>
            {
                // Initialises notifications at this point of the FTUE, as the non-FTUE spin also
                // does.
                NotificationsManager.Instance.Init();
                group.interactable = true;
                StopAllCoroutines();

                // The save already received this gold in OnSpinRewardSetFTUE; this line only
                // passes the amount to GameUI.
                UIManager.Instance.GameUI.AddGolds((int)spinRward);
                // Clears the FTUE spin so the rebuild moves on. With gold at or above GATCHA_COST,
                // the FTUE gatcha button comes next; otherwise the rebuild falls through to the
                // later branches.
                parameters.ftueRewardAvailable = false;
                parameters.ftueGatchaAvailable = saveService.Save.Gold >= GatchaManager.GATCHA_COST;
                parameters.shortShow = true;
                // The StopAllCoroutines call above ends the earlier show animation before
                // BuildScreen starts a new one.
                BuildScreen();

            });
        }

        // FTUE
        private void OnSpinRewardSetFTUE(SpinReward spinRward)
        {
            // Advances the FTUE step before the global save, so the save records that the spin was
            // collected; GetEndScreenParameters checks this step for the gatcha prompt.
            saveService.Global.content.FTUEStep = GlobalData.FTUEStep.DailyRewardCollected;

            // The spin result is cast to the gold amount that is added.
            saveService.Save.AddGold((int)spinRward);
            // The game save and the global save are two separate calls; their callbacks only log.
            saveService.SaveGame((success) =>
            {
                Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
            }, true);
            saveService.SaveGlobal(() =>
            {
                Kilogger.Debug("GLOBAL DATA SAVED AFTER REWARDED GOLD");

            });
        }

        // DEPENDING on progress
        private void ShowInfoButtons()
        {
            // Gatcha check
            if (saveService.Save.Gold >= GatchaManager.GATCHA_COST)
            {
                // Having enough gold takes precedence over the rotation: the gatcha is offered
                // whenever it is affordable.
                parameters.mainButton = MainButtonType.Gatcha;
                SetupGatchaButton(mainBigButton);

                AlternateSecondaryButton();
            }


            // Gold to gatcha
            else if (DISPLAY_COUNT % 3 == 0)
            {
                // When the gatcha is not affordable, DISPLAY_COUNT % 3 rotates the offer:
                // remainder 0 shows the gold still needed, 1 shows mission progress if a mission
                // is active, and anything else shows the daily reward countdown. Example: show 7
                // gives 1, so with no active mission it falls to the countdown.
                parameters.mainButton = MainButtonType.Gatcha;
                SetupGoldToGatchaButton(mainBigButton);

                AlternateSecondaryButton();
            }
            // Mission check
            else if (DISPLAY_COUNT % 3 == 1 && MissionsAndAchievementsManager.Instance.IsMissionActive)
            {
                parameters.mainButton = MainButtonType.Mission;
                // Mission progress goes on the mission slot, while AlternateSecondaryButton still
                // fills secondaryBigButton.
                SetupMissionProgressButton(mainMissionBigButton, false);

                AlternateSecondaryButton();
            }
            else
            {
                // Reward check
                parameters.mainButton = MainButtonType.DailyReward;
                // Also catches remainder 1 when no mission is active.
                SetupTimeToRewardButton(mainBigButton);

                AlternateSecondaryButton();
            }

            // Each path above switches on a main or mission-main button, so the animation has
            // something to grow.
            StartCoroutine(ShowButtonsCouroutine());
        }

        // DEPENDING on progress ass AdsManager
        private void ShowMissionButtons()
        {
            // Reached only on even shows when both mission ad placements are available.
            parameters.mainButton = MainButtonType.Mission;
            if (MissionsAndAchievementsManager.Instance.IsMissionActive)
            {
                // With an active mission, the replace ad is offered on the main slot and the
                // progress moves to the mission secondary slot.
                if (parameters.replaceMissionAdAvailable)
                {
                    SetupReplaceMissionButton(mainBigButton);
                    SetupMissionProgressButton(secondaryMissionBigButton, false);
                }
                else
                {
                    SetupMissionProgressButton(mainBigButton, false);
                    AlternateSecondaryButton();
                }
            }
            else if (parameters.newMissionAdAvailable)
            {
                // With no active mission, a new mission is offered by ad, with the countdown to
                // the free one as the secondary button.
                SetupNewMissionButton(mainBigButton);
                SetupTimeToMissionButton(secondaryBigButton);
            }
            else
            {
                // If no mission ad applies, the countdown becomes the main button.
                SetupTimeToMissionButton(mainBigButton);
                AlternateSecondaryButton();
            }
            StartCoroutine(ShowButtonsCouroutine());
        }

        /// <summary>
        /// Fills secondaryBigButton from parameters.mainButton and the static
        /// SECONDARY_DISPLAY_COUNT. A DailyReward main gets a gatcha or gold-to-gatcha button, a
        /// Gatcha main gets the daily countdown, and Mission or RewardedAd mains alternate between
        /// the two by the counter's parity.
        /// </summary>
        private void AlternateSecondaryButton()
        {
            // Incremented on every call, even for main types that ignore it, so the alternation
            // can advance by more than one between mission or ad screens.
            SECONDARY_DISPLAY_COUNT++;
            // Gatcha check
            switch (parameters.mainButton)
            {
                case MainButtonType.DailyReward:
                   // CanSpend decides the gatcha here, while ShowInfoButtons compares Gold to
                   // GATCHA_COST directly.
                   if (saveService.Save.CanSpend(GatchaManager.GATCHA_COST))
                   {
                       SetupGatchaButton(secondaryBigButton);
                   }
                   // Gold to gatcha
                   else
                   {
                       SetupGoldToGatchaButton(secondaryBigButton);
                   }
                   break;
                case MainButtonType.Gatcha:
                   SetupTimeToRewardButton(secondaryBigButton);
                   break;
                case MainButtonType.Mission:
                   // Example: counter 4 is even, so a gatcha or gold-to-gatcha button; counter 5
                   // is odd, so the daily reward countdown.
                   if (SECONDARY_DISPLAY_COUNT % 2 == 0)
                   {
                       if (saveService.Save.CanSpend(GatchaManager.GATCHA_COST))
                       {
                            SetupGatchaButton(secondaryBigButton);
                       }
                       // Gold to gatcha
                       else
                       {
                            SetupGoldToGatchaButton(secondaryBigButton);
                       }
                    } else if (SECONDARY_DISPLAY_COUNT % 2 == 1)
                    {
                        SetupTimeToRewardButton(secondaryBigButton);
                    }
                    break;
                case MainButtonType.RewardedAd:
                    // Same alternation as the Mission case.
                    if (SECONDARY_DISPLAY_COUNT % 2 == 0)
                    {
                        if (saveService.Save.CanSpend(GatchaManager.GATCHA_COST))
                        {
                            SetupGatchaButton(secondaryBigButton);
                        }
                        // Gold to gatcha
                        else
                        {
                            SetupGoldToGatchaButton(secondaryBigButton);
                        }
                    }
                    else
                    {
                        SetupTimeToRewardButton(secondaryBigButton);
                    }
                    break;
            }
        }

        // MISSION progress is validaed

        private void ShowMissionReward()
        {
            // Marks the main type as Mission; no secondary button is set up for this screen.
            parameters.mainButton = MainButtonType.Mission;
            secondaryBigButton.gameObject.SetActive(false);
            SetupMissionRewardButton(mainBigButton);
            StartCoroutine(ShowButtonsCouroutine());
        }


        private void ShowButtonsWithAd()
        {
            parameters.mainButton = MainButtonType.RewardedAd;
            // SetupAdButton fills mainBigButton and registers the earn-gold pointcut.
            SetupAdButton();

            AlternateSecondaryButton();
            StartCoroutine(ShowButtonsCouroutine());
        }

        private void ShowButtonsWithDailyReward()
        {
            // The daily reward screen shows only the main button.
            parameters.mainButton = MainButtonType.DailyReward;
            secondaryBigButton.gameObject.SetActive(false);
            SetupDailyRewardButton(mainBigButton);
            StartCoroutine(ShowButtonsCouroutine());
        }

        // Bouncy animation showing the button
        private IEnumerator ShowButtonsCouroutine()
        {
            // Each active button starts flattened at scale (1, 0, 1) so it can grow on Y to full
            // size; inactive buttons are left alone.
            if (mainBigButton.gameObject.activeInHierarchy)
            {
                mainBigButton.transform.localScale = Vector3.right + Vector3.forward;
            }
            if (secondaryBigButton.gameObject.activeInHierarchy)
            {
                secondaryBigButton.transform.localScale = Vector3.right + Vector3.forward;
            }
            if (mainMissionBigButton.gameObject.activeInHierarchy)
            {
                mainMissionBigButton.transform.localScale = Vector3.right + Vector3.forward;
            }
            if (secondaryMissionBigButton.gameObject.activeInHierarchy)
            {
                secondaryMissionBigButton.transform.localScale = Vector3.right + Vector3.forward;
            }

            // Layout groups are collected now, then the coroutine waits a frame so newly enabled
            // buttons are in place before each layout is forced to rebuild; this settles their
            // positions before they grow.
            var layouts = GetComponentsInChildren<LayoutGroup>();
            yield return new WaitForEndOfFrame();
            foreach (var layout in layouts)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
            }
            // A second frame wait lets the rebuilt layout settle before any tween starts.
            yield return new WaitForEndOfFrame();

                // Expects an AudioSource on this object; it plays once for each button that grows.
                AudioSource source = GetComponent<AudioSource>();
            // After an action flow, shortShow skips the start delay so the rebuilt screen appears
            // at once.
            if (!parameters.shortShow)
            {
                yield return new WaitForSeconds(buttonStartAnimationDelay);
            }

            // The main and mission-main buttons grow together; the secondary ones follow after
            // secondaryButtonDelay.
            if (mainBigButton.gameObject.activeInHierarchy)
            {
                source.Play();
                // DOTween tweens run outside this coroutine, so StopAllCoroutines halts the later
                // steps but not a tween that has already started.
                mainBigButton.transform.DOScale(Vector3.one, buttonAnimationTime);
            }

            if (mainMissionBigButton.gameObject.activeInHierarchy)
            {
                source.Play();
                mainMissionBigButton.transform.DOScale(Vector3.one, buttonAnimationTime);
            }

            yield return new WaitForSeconds(secondaryButtonDelay);

            if (secondaryBigButton.gameObject.activeInHierarchy)
            {
                source.Play();
                secondaryBigButton.transform.DOScale(Vector3.one, buttonAnimationTime);
            }
            if (secondaryMissionBigButton.gameObject.activeInHierarchy)
            {
                source.Play();
                secondaryMissionBigButton.transform.DOScale(Vector3.one, buttonAnimationTime);
            }
        }

        //******************************** Buttons logic ***************************************//

        private void SetupMissionProgressButton(BigButton button, bool newMission)
        {
            // Fills the data from the current mission: mainText is its translated text with the
            // objective inserted, and subText is the raw "progress / objective". Both numbers and
            // newMission also go to SetData. Example: progress 3 of 10 shows "3 / 10".
            button.gameObject.SetActive(true);

            var data = missionCompletionStatus;
            data.mainText = DataManager.Instance.Translation.GetTranslation(MissionsAndAchievementsManager.Instance.CurrentMission.text, new string[] { MissionsAndAchievementsManager.Instance.Objective.ToString() });
            data.subText = MissionsAndAchievementsManager.Instance.Progession + " / " + MissionsAndAchievementsManager.Instance.Objective;

            // No click action is passed, so this button only shows progress.
            button.SetData(data, null, MissionsAndAchievementsManager.Instance.Progession, MissionsAndAchievementsManager.Instance.Objective, newMission);
        }

        /// <summary>
        /// Sets up an ad offer that replaces the current mission, and registers the replace-mission
        /// pointcut for analytics.
        /// </summary>
        private void SetupReplaceMissionButton(BigButton button)
        {
            // Overwrites any pending pointcut; BuildScreen already sent the previous one at the
            // start of this build.
            pointcutEvent = new PointcutEvent() { pointcut = AdsVideoEnum.endgame_replace_mission.ToString() };

            button.gameObject.SetActive(true);
            var data = switchMissionButton;

            data.mainText = DataManager.Instance.Translation[data.mainText];
            data.subText = DataManager.Instance.Translation[data.subText];

            button.SetData(data, () =>
            {
                GetNewMissionOnAds(true);
            });
        }

        /// <summary>
        /// Same as the replace offer, but with the new-mission data, pointcut and ad placement.
        /// </summary>
        private void SetupNewMissionButton(BigButton button)
        {
            pointcutEvent = new PointcutEvent() { pointcut = AdsVideoEnum.endgame_new_mission.ToString() };

            button.gameObject.SetActive(true);
            var data = mewMissionButton;
            data.mainText = DataManager.Instance.Translation[data.mainText];
            data.subText = DataManager.Instance.Translation[data.subText];

            button.SetData(data, () =>
            {
                GetNewMissionOnAds(false);
            });
        }

        private void SetupTimeToMissionButton(BigButton button)
        {
            // Shows a live countdown to MissionsAndAchievementsManager.TimeForNextMission;
            // data.subText is the translation key the coroutine fills each second.
            button.gameObject.SetActive(true);
            var data = timeToMissionButton;
            data.mainText = DataManager.Instance.Translation[data.mainText];

            button.SetData(data);
            // When the countdown ends, a new mission is created and saved, this button is hidden,
            // and the mission progress slot is shown flagged as new, without a full rebuild.
            StartCoroutine(UpdateRemainingTime(button, MissionsAndAchievementsManager.Instance.TimeForNextMission - DateTime.UtcNow, data.subText, () =>
            {
                MissionsAndAchievementsManager.Instance.NewMission();
                MissionsAndAchievementsManager.Instance.ApplyChanges();
                saveService.SaveGame((successSave) =>
                {
                    Kilogger.Debug("GAME SAVED AFTER NEW MISSION :" + successSave);
                }, false);
                button.gameObject.SetActive(false);
                SetupMissionProgressButton(mainMissionBigButton, true);
            }));
        }

        /// <summary>
        /// Updates the button's subtext once per second from remainingTime, counting down on its
        /// own rather than rereading the target time, and calls callback once when it reaches zero.
        /// It runs until then or until StopAllCoroutines.
        /// </summary>
        private IEnumerator UpdateRemainingTime(BigButton button, TimeSpan remainingTime, string translationKey, Action callback)
        {
            while (true)
            {
                // Formats the time as H:MM:SS using the Hours component, which leaves out whole
                // days. Example: 1 h 5 min 9 s shows "1:05:09".
                var timeString = remainingTime.Hours + ":" + remainingTime.Minutes.ToString("d2") + ":" + remainingTime.Seconds.ToString("d2");
                button.UpdateSubText(DataManager.Instance.Translation.GetTranslation(translationKey, new string[] { timeString }));

                // Uses scaled game time, so the count follows Time.timeScale.
                yield return new WaitForSeconds(1);
                remainingTime = remainingTime.Subtract(new TimeSpan(0, 0, 1));

                // Checked only after the first wait, so a span already at or below zero is still
                // shown once and the callback fires after one second.
                if (remainingTime <= TimeSpan.Zero)
                {
                    callback();
                    break;
                }
            }
        }

        // Mission progress

        private void SetupMissionRewardButton(BigButton button)
        {
            // Button that collects the completed mission's reward through UseMissionReward.
            button.gameObject.SetActive(true);
            var data = missionCompleteButton;
            data.mainText = DataManager.Instance.Translation[data.mainText];
            data.subText = DataManager.Instance.Translation[data.subText];

            button.SetData(data, () =>
            {
                UseMissionReward();
            });
        }
        // Gold to gatcha button if you don't have enought
        private void SetupGoldToGatchaButton(BigButton button)
        {
            button.gameObject.SetActive(true);
            var data = goldToGatcha;
            data.mainText = DataManager.Instance.Translation[data.mainText];
            // Gold still needed for one gatcha. Example: if the cost were 100 and the player had
            // 60 gold, the subtext would get "40". ShowInfoButtons only reaches this with gold
            // below the cost.
            var goldNb = GatchaManager.GATCHA_COST - saveService.Save.Gold;
            
            data.subText = DataManager.Instance.Translation.GetTranslation(data.subText, new string[] { goldNb.ToString() });

            button.SetData(data);
        }

        // Regular daily reward button ready to used
        private void SetupDailyRewardButton(BigButton button)
        {
            // Ready daily reward; clicking it starts the lucky spin through UseDailyReward.
            button.gameObject.SetActive(true);
            BigButton.BigButtonData buttonData = dailyRewardButtonData;
            buttonData.mainText = DataManager.Instance.Translation[buttonData.mainText];
            buttonData.subText = DataManager.Instance.Translation[buttonData.subText];
            button.SetData(buttonData, () =>
            {
                UseDailyReward();
            });
        }

        // time before daily reward is available
        private void SetupTimeToRewardButton(BigButton button)
        {
            // Countdown to dailyReward.AvailabilityTime; when it ends, the same button is turned
            // into the ready daily reward button in place.
            button.gameObject.SetActive(true);
            var data = timeToReward;
            data.mainText = DataManager.Instance.Translation[data.mainText];

            button.SetData(data);
            StartCoroutine(UpdateRemainingTime(button, (dailyReward.AvailabilityTime - DateTime.UtcNow), timeToReward.subText, () =>
            {
                SetupDailyRewardButton(button);
            }));
        }

        // Gatcha button regural, you have enought golds, lets play! (PROCESS)
        private void SetupGatchaButton(BigButton button)
        {
            // Clicking first requests the end-game interstitial; the gatcha opens afterwards
            // either way.
            button.gameObject.SetActive(true);
            BigButton.BigButtonData buttonData = RainbowDayManager.Instance.IsRainbowDay ? gatchaRainbowButton : gatchaButton;
            buttonData.mainText = DataManager.Instance.Translation[buttonData.mainText];
            buttonData.subText = DataManager.Instance.Translation[buttonData.subText];
            button.SetData(buttonData, () =>
            {
                AdsManager.Instance.DisplayEndGameInterstital((adDisplayed) =>
                {
                    if (adDisplayed)
                    {
                        // When an interstitial played, the no-ads popup is shown first, and the
                        // gatcha opens once it closes, whether or not anything was bought.
                        var popup = Instantiate(noAdsPopupTemplate, transform);
                        popup.SetupAndShow((purchased) =>
                        {
                        ApplicationManager.Instance.OpenGatcha();
                        });
                    }
                    else
                    {
                    ApplicationManager.Instance.OpenGatcha();
                    }
                });
            });
        }

        // User don't want to wait so he watchs a Ad for gold
        private void SetupAdButton()
        {
            // Registers the earn-gold pointcut so analytics record whether this offer was taken.
            pointcutEvent = new PointcutEvent() { pointcut = AdsVideoEnum.endgame_earn_gold.ToString() };

            // Fills the main slot; the ad itself runs in WatchAdToEarnGold.
            mainBigButton.gameObject.SetActive(true);
            var data = EarnGoldButtonData;
            data.mainText = DataManager.Instance.Translation[data.mainText];
            data.subText = DataManager.Instance.Translation[data.subText];
            mainBigButton.SetData(data, () =>
            {
                WatchAdToEarnGold();
            });
        }

        //******************************** Buttons Actions ***************************************//
        // Closing this menu
        protected override void DoHide()
        {
            // Unity's bool check is false for a missing or destroyed Animator, and in that case
            // the coroutines are not stopped either.
            if (endMenuAnimator)
            {
                Kilogger.Debug("HIDE END MENU");
                // STop all co stuff DISABLABLE
                StopAllCoroutines();
                endMenuAnimator.SetBool(MENU_IN, false);
            }
        }

        // Playing again
        private void PlayAgain()
        {
            // The interstitial comes first. Once it reports back, the pending pointcut (an offer
            // never taken) is sent, then the game restarts, either directly or after the no-ads
            // popup closes.
            AdsManager.Instance.DisplayEndGameInterstital((adDisplayed) =>
            {
                if (pointcutEvent != null)
                {
                    Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                    pointcutEvent = null;
                }

                if (adDisplayed)
                {
                    var popup = Instantiate(noAdsPopupTemplate, transform);
                    popup.SetupAndShow((purchased) =>
                    {
                    UIManager.Instance.GameUI.SetScoreShown();
                        GameManager.Instance.StartGame(false);
                    });
                }
                else
                {
                    UIManager.Instance.GameUI.SetScoreShown();
                    GameManager.Instance.StartGame(false);
                }
            });
        }

        // Quitting
        private void BackToMenu()
        {
            // Same interstitial and pointcut handling as PlayAgain, ending in QuitGame.
            AdsManager.Instance.DisplayEndGameInterstital((adDisplayed) =>
            {
                if (pointcutEvent != null)
                {
                    Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                    pointcutEvent = null;
                }

                if (adDisplayed)
                {
                    var popup = Instantiate(noAdsPopupTemplate, transform);
                    popup.SetupAndShow((purchased) =>
                    {
                    GameManager.Instance.QuitGame();
                    });
                }
                else
                {
                GameManager.Instance.QuitGame();
                }
            });
        }

        // Watch ad to get a new mission
        private void GetNewMissionOnAds(bool isReplacingMission)
        {
            // The back button and input are blocked, and all four big buttons hidden, until the ad
            // or popup resolves and BuildScreen restores them.
            UIManager.Instance.canBackButton = false;

            group.interactable = false;
            mainBigButton.gameObject.SetActive(false);
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);

            // The ad is attempted only with a connection; otherwise a popup is shown and the
            // screen is rebuilt with nothing changed.
            if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                // It's ok show the ad
                AdsManager.Instance.ShowRewardedAd((success) =>
                {
                    // if the ad was finished
                    if (success)
                    {
                        // A finished ad marks the pointcut triggered and not skipped before
                        // sending it.
                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = false;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        group.interactable = true;
                        // Creates and saves the new mission, then sets newMissionUnlocked so the
                        // rebuild shows its progress, unless an earlier branch of BuildScreen
                        // applies.
                        MissionsAndAchievementsManager.Instance.NewMission();
                        MissionsAndAchievementsManager.Instance.ApplyChanges();
                        saveService.SaveGame((successSave) =>
                        {
                            Kilogger.Debug("GAME SAVED AFTER NEW MISSION :" + successSave);
                        }, false);

                        parameters.newMissionUnlocked = true;
                        parameters.shortShow = true;
                        BuildScreen();
                    }
                    else // If the ad has beenc skipped
                    {
                        // A skipped ad sends the pointcut as triggered and skipped, and the screen
                        // is rebuilt without a new mission.
                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = true;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }

                        group.interactable = true;
                        parameters.shortShow = true;
                        BuildScreen();
                    }

                }, (isReplacingMission ? AdsVideoEnum.endgame_replace_mission : AdsVideoEnum.endgame_new_mission));
            }
            else // If no internet connexion, I'm sorry
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () =>
                {
                    group.interactable = true;
                    parameters.shortShow = true;
                    BuildScreen();
                });
            }
        }

        // Collecting the mission reward
        private void UseMissionReward()
        {
            // Blocks the back button and hides all four buttons while the reward screen is up.
            UIManager.Instance.canBackButton = false;

            group.interactable = true;
            mainBigButton.gameObject.SetActive(false);
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);

            // Marks the mission rewarded before the reward screen, then asks the remote mission
            // data and the ad manager whether doubling can be offered.
            MissionsAndAchievementsManager.Instance.SetMissionRewarded();
            var missionRemote = RemoteModels.GetRemoteModel<MissionsRemoteData>();
            var adAvailable = missionRemote.CanDoubleMissionReward && AdsManager.Instance.IsAdAvailable(AdsVideoEnum.mission_double_reward);

            // Offers the 50 gold reward, with the doubling option only when both checks pass.
            UIManager.Instance.WinReward.Show(SpinReward.g50, adAvailable, (doubleReward) =>
            {
                // The base 50 gold is added and saved on close, whether or not doubling was
                // chosen.
                saveService.Save.AddGold(50);
                MissionsAndAchievementsManager.Instance.ApplyChanges();

                saveService.SaveGame((success) =>
                {
                    Kilogger.Debug("GAME SAVED AFTER MISSION REWARDED");
                }, true);

                // These flags steer the rebuild from the reward to a new-mission offer or a
                // countdown.
                parameters.missionRewardUnlocked = true;
                parameters.missionRewardAvailable = false;

                // Doubling hands off to the ad flow, which itself ends in OnRewardUsed.
                if (doubleReward)
                {
                    WatchAdToDoubleMissionReward();
                }
                else
                {
                    // Records that the doubling offer was declined; the BuildScreen that
                    // OnRewardUsed runs sends it.
                    pointcutEvent = new PointcutEvent() { pointcut = AdsVideoEnum.mission_double_reward.ToString(), skipped = false, triggered = false };

                    // RateMe is shown before OnRewardUsed rebuilds the screen.
                    UIManager.Instance.RateMe.Show();
                    OnRewardUsed(50);
                }
            });
        }

        // Watch ad to double the mission reward
        private void WatchAdToDoubleMissionReward()
        {
            // Back stays blocked; each of the three outcomes below ends in OnRewardUsed.
            UIManager.Instance.canBackButton = false;

            if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                // It's ok show the ad
                AdsManager.Instance.ShowRewardedAd((success) =>
                {
                    // if the ad was finished
                    if (success)
                    {
                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = false;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        // Adds the second 50 so the total is 100, saves, and shows the doubled
                        // amount before the rebuild.
                        saveService.Save.AddGold(50);

                        saveService.SaveGame((successSave) =>
                        {
                            Kilogger.Debug("GAME SAVED AFTER DOUBLE MISSION REWARD :" + successSave);
                        }, true);
                        
                        UIManager.Instance.WinReward.Show(SpinReward.g100, false, (_) =>
                        {
                            UIManager.Instance.RateMe.Show();
                                OnRewardUsed(100);
                        });
                    }
                    else // If the ad has beenc skipped
                    {
                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = true;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        // A skipped ad keeps only the first 50, already saved; 0 tells
                        // OnRewardUsed to add nothing more.
                        OnRewardUsed(0);
                    }
                }, AdsVideoEnum.mission_double_reward);
            }
            else // If no internet connexion, I'm sorry
            {
                // Without a connection, the player only confirms, and the first 50 stands.
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () =>
                {
                    OnRewardUsed(0);
                });
            }
        }

        // Using the reward
        private void UseDailyReward()
        {
            // Blocks the back button and hides all four buttons for the spin flow.
            UIManager.Instance.canBackButton = false;
            mainBigButton.gameObject.SetActive(false);
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);

            // Input is restored by OnRewardUsed at the end of the gold paths.
            group.interactable = false;
            // Consumes the reward and stores its save data before the spin opens.
            dailyReward.Use();

            saveService.Save.SetRewardSave(dailyReward.Save);

            // OnSpinRewardSet stores the gold as soon as the result is known; OnLuckySpinComplete
            // then shows it and offers doubling. false selects the non-FTUE spin.
            UIManager.Instance.LuckySpin.Show(OnLuckySpinComplete, OnSpinRewardSet, false);
        }

        // Lucky Spin(TM) is complete. Showing reward and asking for ad
        private void OnLuckySpinComplete(SpinReward spinRward)
        {
            UIManager.Instance.canBackButton = false;
            // A pointcut for the doubling offer is created only when its ad is available.
            bool adAvailble = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.lucky_wheel_double_reward);
            if (adAvailble)
            {
                pointcutEvent = new PointcutEvent() { pointcut = AdsVideoEnum.lucky_wheel_double_reward.ToString() };
            }

            UIManager.Instance.WinReward.Show(spinRward, adAvailble, (doubleReward) =>
            {
                NotificationsManager.Instance.Init();
                // A SecondGatcha result opens a free gatcha: the doubling pointcut is dropped
                // unsent, a zero-gold spin event is logged, and the screen is not rebuilt here.
                if (spinRward == SpinReward.SecondGatcha)
                {
                    pointcutEvent = null;
                    Services.GetService<AnalyticsService>().SendEvent(new SpinEvent() { doubled = false, goldWon = 0, rewardType = "Gatcha" });
                    ApplicationManager.Instance.OpenFreeGatcha();
                }
                else if (doubleReward)
                {
                    // Doubling leaves the flags and the rebuild to WatchAdToDoubleReward.
                    WatchAdToDoubleReward(spinRward);
                }
                else
                {
                    // Declined doubling: the offer is sent as it was set up, the spin is logged as
                    // undoubled gold, and the flags make the rebuild show the next reward
                    // countdown.
                    if (pointcutEvent != null)
                    {
                        Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                        pointcutEvent = null;
                    }
                    Services.GetService<AnalyticsService>().SendEvent(new SpinEvent() { doubled=false, goldWon=(int)spinRward, rewardType="Gold" });

                    parameters.dailyRewardConsumed = true;
                    parameters.dailyRewardAvailable = false;
                    
                    // The gold was already saved in OnSpinRewardSet; this amount only goes to
                    // GameUI.
                    OnRewardUsed((int)spinRward);
                    UIManager.Instance.RateMe.Show();
                }
            });

        }

        // Save after spinning the lucky spin
        private void OnSpinRewardSet(SpinReward spinRward)
        {
            // SecondGatcha carries no gold, so nothing is added or saved for it.
            if (spinRward == SpinReward.SecondGatcha)
            {
                return;
            }
            // The enum value is cast to the gold amount and saved as soon as the spin settles,
            // before any doubling choice.
            saveService.Save.AddGold((int)spinRward);
            saveService.SaveGame((success) =>
            {
                Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
            }, true);
            saveService.SaveGlobal(() =>
            {
                Kilogger.Debug("GLOBAL DATA SAVED AFTER REWARDED GOLD");

            });
        }

        // Asking if the user wants to watch a video to double the reward
        private void WatchAdToDoubleReward(SpinReward reward)
        {
            // Same connection check and outcome pattern as the other rewarded-ad flows.
            UIManager.Instance.canBackButton = false;


            if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                // It's ok show the ad
                AdsManager.Instance.ShowRewardedAd((success) =>
                {
                    // if the ad was finished
                    if (success)
                    {
                        // Logged as doubled, with twice the base amount.
                        Services.GetService<AnalyticsService>().SendEvent(new SpinEvent() { doubled = true, goldWon = (int)reward * 2, rewardType = "Gold" });

                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = false;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        // The base amount is added once more, because OnSpinRewardSet already
                        // saved the first copy. Example: a reward worth 30 saves 30 more here, 60
                        // is shown, and 60 is passed on.
                        saveService.Save.AddGold((int)reward);
                        saveService.SaveGame((successSave) =>
                        {
                            Kilogger.Debug("GAME SAVED AFTER DOUBLE REWARD :" + successSave);
                        }, true);

                        // The doubled number is cast back to SpinReward only to display it.
                        UIManager.Instance.WinReward.Show((SpinReward)((int)reward * 2), false, (_) =>
                        {

                            parameters.dailyRewardConsumed = true;
                            parameters.dailyRewardAvailable = false;
                            OnRewardUsed((int)reward * 2);
                            UIManager.Instance.RateMe.Show();
                        });
                    }
                    else // If the ad has beenc skipped
                    {
                        Services.GetService<AnalyticsService>().SendEvent(new SpinEvent() { doubled = false, goldWon = (int)reward, rewardType = "Gold" });

                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = true;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        // A skipped ad passes SpinReward.error on instead of the base amount;
                        // OnRewardUsed adds gold only for values above zero.
                        reward = SpinReward.error;
                        parameters.dailyRewardConsumed = true;
                        parameters.dailyRewardAvailable = false;
                        OnRewardUsed((int)reward);
                    }
                }, AdsVideoEnum.lucky_wheel_double_reward);
            }
            else // If no internet connexion, I'm sorry
            {
                // Without a connection, the base amount is logged and passed on undoubled after
                // the popup.
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () =>
                {
                    Services.GetService<AnalyticsService>().SendEvent(new SpinEvent() { doubled = false, goldWon = (int)reward, rewardType = "Gold" });
                    parameters.dailyRewardConsumed = true;
                    parameters.dailyRewardAvailable = false;
                    OnRewardUsed((int)reward);
                });
            }
        }

        // Showing the show again "win reward"
        private void OnRewardUsed(int golds)
        {
            // Common end of the reward flows: restores input, stops countdowns, passes gold to
            // GameUI and rebuilds quickly.
            group.interactable = true;
            StopAllCoroutines();
            // Only positive amounts go to GameUI, and only while UIManager and its GameUI exist;
            // the save is not changed here.
            if (golds > 0 && UIManager.Instance && UIManager.Instance.GameUI)
            {
                UIManager.Instance.GameUI.AddGolds(golds);
            }
            // shortShow skips the start delay in the rebuilt animation.
            if (parameters != null)
            {
                parameters.shortShow = true;
            }
            // BuildScreen sends any pending pointcut and picks the next screen from the updated
            // flags.
            BuildScreen();
        }

        // Watching a video to unlock gold to by Gatcha
        private void WatchAdToEarnGold()
        {
            // Blocks back and input and hides all four buttons while the ad and the card minigame
            // run.
            UIManager.Instance.canBackButton = false;

            group.interactable = false;
            mainBigButton.gameObject.SetActive(false);
            secondaryBigButton.gameObject.SetActive(false);
            mainMissionBigButton.gameObject.SetActive(false);
            secondaryMissionBigButton.gameObject.SetActive(false);

            if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                // It's ok show the ad
                AdsManager.Instance.ShowRewardedAd((success) =>
                {
                    // if the ad was finished
                    if (success)
                    {
                        // A finished ad launches the card minigame, whose result callback carries
                        // the outcome.
                        LuckyCardLauncher.LaunchMiniGame((reward) =>
                        {
                            // The card result and the earn-gold pointcut are both sent before the
                            // gold is handled.
                            Services.GetService<AnalyticsService>().SendEvent(new CardsEvent() { goldWon=(int)reward});
                            if (pointcutEvent != null)
                            {
                                pointcutEvent.triggered = true;
                                pointcutEvent.skipped = false;
                                Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                                pointcutEvent = null;
                            }

                            // A valid result is added to the save and saved; then the minigame is
                            // unloaded after 0.3 seconds of real time and the win screen is shown.
                            if (reward != SpinReward.error)
                            {
                                saveService.Save.AddGold((int)reward);
                                saveService.SaveGame((saveSuccess) =>
                                {
                                    Kilogger.Debug("SAVE GAME AFTER AD WATCH : " + saveSuccess);
                                }, true);
                                StartCoroutine(DelayCall(() =>
                                {
                                    LuckyCardLauncher.UnloadMiniGame();
                                }, 0.3f));

                                UIManager.Instance.WinReward.Show(reward, false, (doubleReward) =>
                                {
                                    // goldAdWatched stops BuildScreen from offering the gold ad
                                    // again in this show.
                                    parameters.goldAdWatched = true;
                                    OnRewardUsed((int)reward);
                                });
                            }
                            else
                            {
                                // With an error result, no gold is added or saved; the minigame is
                                // still unloaded and a result screen shown before the rebuild.
                                StartCoroutine(DelayCall(() =>
                                {
                                    LuckyCardLauncher.UnloadMiniGame();
                                }, 0.3f));
                                UIManager.Instance.WinReward.Show(SpinReward.g20, false, (doubleReward) =>
                                {
                                    parameters.goldAdWatched = true;
                                    OnRewardUsed((int)reward);
                                });
                            }

                        });
                    }
                    else // If the ad has beenc skipped
                    {
                        if (pointcutEvent != null)
                        {
                            pointcutEvent.triggered = true;
                            pointcutEvent.skipped = true;
                            Services.GetService<AnalyticsService>().SendEvent(pointcutEvent);
                            pointcutEvent = null;
                        }
                        // A skipped ad also counts as watched for the offer rotation, so it is not
                        // offered again this show.
                        parameters.goldAdWatched = true;
                        OnRewardUsed(0);
                    }
                }, AdsVideoEnum.endgame_earn_gold);
            }
            else // If no internet connexion, I'm sorry
            {
                // With no connection, the offer is retired for this show after the popup, and the
                // screen is rebuilt.
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () =>
                {
                    parameters.goldAdWatched = true;

                    OnRewardUsed(0);
                });
            }
        }

        /// <summary>
        /// Creates the next mission directly, applies and saves it, and swaps the two mission
        /// flags; BuildScreen then shows its progress in the same branch.
        /// </summary>
        private void UnlockMission()
        {
            MissionsAndAchievementsManager.Instance.NewMission();

            MissionsAndAchievementsManager.Instance.ApplyChanges();
            saveService.SaveGame((successSave) =>
            {
                Kilogger.Debug("GAME SAVED AFTER NEW MISSION :" + successSave);
            }, false);

            parameters.newMissionAvailable = false;
            parameters.newMissionUnlocked = true;
        }

        /// <summary>
        /// Runs callback after the given seconds of real time, unaffected by Time.timeScale; a
        /// StopAllCoroutines call before then cancels it.
        /// </summary>
        private IEnumerator DelayCall(Action callback, float time)
        {
            yield return new WaitForSecondsRealtime(time);
            callback();
        }
    }
}
