/*
 * Drives the in-game challenge interface: an offer button with a countdown, an objective panel
 * with the remaining score, and the won or failed end panels with their retry and reward flows.
 * Prepare must run first to set the Model and reset the texts and panels. ShowChallengeButton then
 * chooses one of three button variants, and its outcome goes back through OnChallengeAccepted. The
 * button is accepted by a tap, accepted or declined after a rewarded ad, or declined when the
 * countdown ends. Once the model is wired, score changes flow through OnScoreUpdated into the
 * objective text. The end methods update the ChallengeService event counters and the save, show
 * ads through AdsManager, and finally hand control to UIManager.
 */
using System;
using DG.Tweening;
using quarefen.core;
using quarefen.core.remote;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.challenges.ui
{
    public class ChallengeGameplayHUD : ModelBehaviour<Challenge>
    {
        /// <summary>
        /// One of three interchangeable offer layouts: free, ad-gated, or wait. All three slide
        /// between the same in and out positions, and each uses its time image as a countdown
        /// gauge.
        /// </summary>
        [Serializable]
        public class ChallengeButton
        {
            public GameObject panel;
            public Button button;
            public Text title;
            public Text subtitle;
            public Text reward;
            public Image time;

            /// <summary>
            /// Resets the layout before each offer. It clears old listeners, sets the titles, and
            /// hides the panel at unit scale so that AnimateButton can slide it in again.
            /// </summary>
            public void Init(Challenge challenge)
            {
                if (button) button.onClick.RemoveAllListeners();
                title.text = DataManager.Instance.Translation["DAILY CHALLENGE"];
                subtitle.text = challenge.Config.name;
                panel.SetActive(false);
                
                panel.transform.localScale = Vector3.one;
            }
        }
        
        /// <summary>
        /// Animator parameter hashes, computed once and shared by every instance.
        /// </summary>
        private static int OBJECTIVE_PANEL_DISPLAY = Animator.StringToHash("CHALLENGE_DISPLAY");
        private static int OBJECTIVE_PANEL_SCORE_ONLY = Animator.StringToHash("CHALLENGE_SHOW_SCORE_ONLY");
        private static int CHALLENGE_BUTTON_CLICKED = Animator.StringToHash("CHALLENGE_BUTTON_CLICKED");

        [Header("ChallengeButton")]
        [SerializeField]
        private GameObject challengeButtonParent;
        [SerializeField] private Animator buttonEffect;
        /// <summary>
        /// Length in seconds of the offer countdown. The colour fade uses this value minus two, so
        /// the default of 5 gives a 3 s fade to red over a 5 s drain.
        /// </summary>
        [SerializeField] float challengeTime = 5f;
        [SerializeField] Transform challengeButtonOutPos;
        
        [Header("Challenge Buttons")]
        [SerializeField] private ChallengeButton challengeButton;
        [SerializeField] private ChallengeButton challengeButtonAds;
        [SerializeField] private ChallengeButton challengeButtonNoAds;
        
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        private float challengeTimer;
        private Vector3 challengeButtonInPos;
    
        [Header("End Panel")]
        [SerializeField] GameObject endPanelFailed;
        [SerializeField] Button retryButton;
        [SerializeField] GameObject endPanelWon;
        [SerializeField] Image retryTimeImage;
        [SerializeField] Button retryButtonNoAd;
        [SerializeField] Image retryTimeImageNoAd;

        [Header("Objective Panel")]
        [SerializeField] private GameObject objectivePanel;
        [SerializeField] private Text objectiveChallengeName;
        [SerializeField] private Text objectiveChallengeDescription;
        [SerializeField] private Text objectiveChallengeScore;
        [SerializeField] private Animator objectiveAnimator;
        /// <summary>
        /// Delay in seconds, from 0 to 5, before ObjectivePanelShowScoreOnly fires its trigger.
        /// </summary>
        [SerializeField, Range(0, 5)] private float objectivePanelOutDelay;
        
        
        //EVENTS 
        public Action<bool> OnChallengeAccepted;
        /// <summary>
        /// Holds the analytics event for the ad-gated offer while it is on screen. The tap handler
        /// and the countdown completion both check this field, and whichever sends the event sets
        /// it back to null.
        /// </summary>
        private PointcutEvent startChallengePointcut;
        
        private void Awake()
        {
            // Captures the on-screen position of the free button's panel. All three layouts slide
            // back to this single point, so they must share one position in the scene.
            challengeButtonInPos = challengeButton.panel.transform.position;
        }

        public void Prepare(Challenge challenge)
        {
            Model = challenge;
            
            // Sets the score counter back to zero so the new challenge's first positive integer
            // score updates the text.
            lastPoint = 0;
            
            objectiveChallengeName.text = Model.Config.name + " CHALLENGE";
            objectiveChallengeDescription.text = DataManager.Instance.Translation[Model.Config.descritpionKey];
            // Shows the full objective at the start. OnScoreUpdated later replaces it with the
            // amount still needed.
            objectiveChallengeScore.text = Model.Objective.ToString();
            
            objectivePanel.gameObject.SetActive(false);
            endPanelFailed.gameObject.SetActive(false);
            endPanelWon.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Paired with OnUnwireModel, so the score handler is attached and detached symmetrically
        /// for each model.
        /// </summary>
        protected override void OnWireModel()
        {
            Model.OnScoreUpdated += OnScoreUpdated;
        }

        protected override void OnUnwireModel()
        {
            Model.OnScoreUpdated -= OnScoreUpdated;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Only one of the three variants is shown. The callback receives true when the player
        /// commits to the challenge and false when they decline, skip the ad, or let the countdown
        /// run out.
        /// </summary>
        public void ShowChallengeButton(Action<bool> challengeAccepted)
        {
            this.OnChallengeAccepted = challengeAccepted;
            challengeButton.Init(Model);
            challengeButtonAds.Init(Model);
            challengeButtonNoAds.Init(Model);
            
            challengeButtonParent.SetActive(true);

            var saveService = Services.GetService<SaveService>();
            // A skin attribute allows a free retry even when the challenge has no lives left.
            var hasFreeLife = saveService.Save.HasSkinAttribute(Attribute.retryChallengeForFree);

            if (Model.RemainingLifes > 0 || hasFreeLife)
            {
                // The shared challenge event counts offers, ad views and wins. It is sent and
                // cleared when the first challenge is won.
                var challengeEvent = Services.GetService<ChallengeService>().ChallengeEvent;
                if(challengeEvent != null)
                    challengeEvent.buttonShows++;
                
                // Show Free to play
                if (Model.Config.rewardAFluffy)
                {
                    // Offers the fluffy unless it is already owned and shiny; in that case it
                    // falls back to the gold reward. DisplayReward uses the same rule.
                    if (!Model.RewardedSkin.IsOwned || (Model.RewardedSkin.IsOwned && !Model.RewardedSkin.IsShiny))
                        challengeButton.reward.text =
                            DataManager.Instance.Translation.GetTranslation("CHALLENGE WIN FLUFFY", Model.RewardedSkin.name);
                    else
                        challengeButton.reward.text = DataManager.Instance.Translation.GetTranslation("CHALLENGE WIN GOLD", ((int)Model.Config.goldReward).ToString());
                }
                else
                    challengeButton.reward.text = DataManager.Instance.Translation.GetTranslation("CHALLENGE WIN GOLD", ((int)Model.Config.goldReward).ToString());
                
                challengeButton.panel.SetActive(true);

                AnimateButton(challengeButton);

                // The listener removes itself first, so a second tap during the exit animation
                // cannot report acceptance twice. AnimateChallengeButtonClicked then kills the
                // countdown, so its completion never declines.
                challengeButton.button.onClick.AddListener(() =>
                {
                    challengeButton.button.onClick.RemoveAllListeners();
                    OnChallengeAccepted?.Invoke(true);
                    AnimateChallengeButtonClicked(challengeButton);
                });
            }
            else if (AdsManager.Instance.IsAdAvailable(AdsVideoEnum.challenge_retry))
            {
                // Kept in a field rather than a local so that the countdown completion in
                // AnimateButton can send it with triggered false when the player never taps.
                this.startChallengePointcut = new PointcutEvent()
                {
                    pointcut = AdsVideoEnum.challenge_retry.ToString(),
                };

                var challengeEvent = Services.GetService<ChallengeService>().ChallengeEvent;
                if(challengeEvent != null)
                    challengeEvent.buttonShows++;
                
                challengeButtonAds.panel.SetActive(true);
                AnimateButton(challengeButtonAds);
                
                challengeButtonAds.button.onClick.AddListener(() =>
                {
                    challengeButtonAds.button.onClick.RemoveAllListeners();
                    // The game stays paused while the ad plays and is unpaused in the ad callback
                    // whatever the result.
                    GameManager.Instance.Pause();
                    this.startChallengePointcut.triggered = true;
                    AdsManager.Instance.ShowRewardedAd((completed) =>
                    {
                        GameManager.Instance.UnPause();
                        if (completed)
                        {
                            if (challengeEvent != null)
                                challengeEvent.adsCount++;

                            var data = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
                            // A watched ad refills the lives to the remotely configured count.
                            // This lets later retries take the free path.
                            Model.RemainingLifes = data.ChallengeNumberOfLifes;

                            startChallengePointcut.skipped = false;
                            Services.GetService<quarefen.services.analytics.AnalyticsService>()
                                .SendEvent(startChallengePointcut);
                            // Cleared after sending so that no other path sends the same event a
                            // second time.
                            startChallengePointcut = null;

                            OnChallengeAccepted?.Invoke(true);

                            AnimateChallengeButtonClicked(challengeButtonAds);
                        }
                        else
                        {
                            startChallengePointcut.skipped = true;
                            Services.GetService<quarefen.services.analytics.AnalyticsService>()
                                .SendEvent(startChallengePointcut);
                            startChallengePointcut = null;

                            // Stops the countdown so its completion does not decline a second
                            // time.
                            challengeButtonAds.time.DOKill();
                            OnChallengeAccepted?.Invoke(false);
                        }
                    }, AdsVideoEnum.challenge_retry);
                });
            }
            else
            {
                // Show Time to retry
                challengeButtonNoAds.reward.text = DataManager.Instance.Translation.GetTranslation("CHALLENGE NEXT TRY", Model.TimeToNextTry.ToString());
                
                // This variant registers no click listener. Its countdown completion in
                // AnimateButton is the only outcome, and it always declines.
                challengeButtonNoAds.panel.SetActive(true);
                
                AnimateButton(challengeButtonNoAds);
            }
        }
        
        /// <summary>
        /// Restarts the countdown gauge from full and white and slides the panel in. When the fill
        /// reaches zero, the button slides out, any pending ad pointcut is sent as neither
        /// triggered nor skipped, and the offer is declined. Accept paths must kill these tweens
        /// with DOKill, which does not complete them, to stop that decline.
        /// </summary>
        public void AnimateButton(ChallengeButton cb)
        {
            // Kills tweens left from an earlier offer on the same image, so their completion
            // cannot fire a stale decline.
            cb.time.DOKill();
            cb.time.fillAmount = 1;
            cb.time.color = Color.white;
            cb.time.DOColor(Color.red, challengeTime - 2).SetEase(Ease.InCubic).Play();
            cb.time.DOFillAmount(0, challengeTime).OnComplete(() =>
            {
                HideChallengeButtonAnim(cb);
                if (this.startChallengePointcut != null)
                {
                    startChallengePointcut.skipped = false;
                    startChallengePointcut.triggered = false;
                    Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(startChallengePointcut);
                    startChallengePointcut = null;
                }
                OnChallengeAccepted?.Invoke(false);
            }).Play();
            cb.panel.transform.DOMove(challengeButtonInPos, 0.3f).SetEase(Ease.OutBack);
        }
        
        /// <summary>
        /// Listeners are removed before the slide-out so a tap during the 0.2 s move does nothing.
        /// The panel is deactivated only when the move ends.
        /// </summary>
        private void HideChallengeButtonAnim(ChallengeButton cb)
        {
            if(cb.button)
                cb.button.onClick.RemoveAllListeners();
            cb.panel.transform.DOMove(challengeButtonOutPos.transform.position, 0.2f).SetEase(Ease.InBack).OnComplete(
                () =>
                {
                    cb.panel.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Called on all three layouts; for panels that are already hidden this only repeats the
        /// move and deactivation.
        /// </summary>
        public void HideChallengesButtonAnim()
        {
            HideChallengeButtonAnim(challengeButton);
            HideChallengeButtonAnim(challengeButtonAds);
            HideChallengeButtonAnim(challengeButtonNoAds);
        }

        /// <summary>
        /// Timeline after acceptance: 0.1 s wait, click effect trigger, 0.5 s wait, 0.2 s slide
        /// out, 0.2 s wait, then the objective panel appears, about 1 s in all. Killing the gauge
        /// first keeps AnimateButton's completion from declining the accepted offer.
        /// </summary>
        public void AnimateChallengeButtonClicked(ChallengeButton cb)
        {
            cb.time.DOKill();

            var sequence = DOTween.Sequence();
            sequence.AppendInterval(0.1f);
            sequence.AppendCallback(() =>
            {
                buttonEffect.SetTrigger(CHALLENGE_BUTTON_CLICKED);
            });
            sequence.AppendInterval(0.5f);
            sequence.Append(cb.panel.transform.DOMove(challengeButtonOutPos.transform.position, 0.2f).SetEase(Ease.InBack));
            sequence.AppendInterval(0.2f);
            sequence.AppendCallback(() =>
            {
                ShowObjectivePanel();
                // The panel is already at the out position here, so this call mainly removes
                // listeners and deactivates it.
                HideChallengeButtonAnim(cb);
            });
            sequence.Play();
        }

        public void ShowObjectivePanel()
        {
            objectivePanel.gameObject.SetActive(true);
            // Clears a score-only trigger left from an earlier run, so the panel does not switch
            // straight to score-only on display.
            objectiveAnimator.ResetTrigger(OBJECTIVE_PANEL_SCORE_ONLY);
            objectiveAnimator.SetBool(OBJECTIVE_PANEL_DISPLAY, true);
        }

        public void ObjectivePanelShowScoreOnly()
        {
            // The trigger waits objectivePanelOutDelay seconds, so the full panel stays readable
            // first.
            this.DelayInvoke(() => {
                objectiveAnimator.SetTrigger(OBJECTIVE_PANEL_SCORE_ONLY);
            }, objectivePanelOutDelay);
        }

        public void HideObjectivePanel()
        {
            StopAllCoroutines();
            objectiveAnimator.SetBool(OBJECTIVE_PANEL_DISPLAY, false);
        }

        /// <summary>
        /// Highest integer score reflected in the text so far. Updates that do not raise it, such
        /// as fractional gains within the same integer, are ignored.
        /// </summary>
        private int lastPoint = 0;
        public void OnScoreUpdated(float score)
        {
            int points = (int)score;
            if (points > lastPoint)
            {
                lastPoint = points;
                // Kills the previous punch without completing it, so rapid score gains restart the
                // effect rather than stacking scale changes.
                objectiveChallengeScore.transform.parent.DOKill(false);
                objectiveChallengeScore.transform.parent.DOPunchScale(Vector3.one * -0.1f, 0.2f, 1, 1);
                // The text changes 0.05 s into the 0.2 s punch. It uses the points value captured
                // at this moment.
                this.DelayInvoke(() =>
                {
                    // Shows what is still needed, floored at zero. With CurrentObjective 10, a
                    // score of 3 shows 7, and a score of 12 gives -2, which is clamped to 0.
                    objectiveChallengeScore.text = Mathf.Clamp(Model.CurrentObjective - points, 0, Model.CurrentObjective).ToString();
                },0.05f);
            }
        }

        public void ShowChallengeEndWon()
        {
            var challengeService = Services.GetService<ChallengeService>();
            if (challengeService.ChallengeEvent != null)
                challengeService.ChallengeEvent.successCount++;
            
            // The accumulated event is sent only when the first challenge is won. Clearing it
            // makes the null checks elsewhere skip counting until the service supplies a new one.
            if (Model.Id == challengeService.challenges.firstChallenge.Id && challengeService.ChallengeEvent != null)
            {
                Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(challengeService.ChallengeEvent);
                challengeService.ChallengeEvent = null;
            }
            
            endPanelWon.gameObject.SetActive(true);
            UIManager.Instance.GameUI.HidePauseButton();

            DisplayReward();
        }

        /// <summary>
        /// After 1.75 s, marks the challenge completed and grants the reward. A fluffy is granted
        /// under the same rule as the offer text; otherwise gold is granted, with an optional ad to
        /// double it. Each path ends by hiding this HUD and showing the end-game UI.
        /// </summary>
        void DisplayReward()
        {
            var saveService = Services.GetService<SaveService>();
            this.DelayInvoke(() =>
            {
                if (Model.Config.rewardAFluffy && (!Model.RewardedSkin.IsOwned || (Model.RewardedSkin.IsOwned && !Model.RewardedSkin.IsShiny)))
                {
                    Model.Save.completed = true;
                    
                    // The skin and the completed flag are saved before the turnaround screen
                    // opens, so closing the game during that screen keeps the reward.
                    saveService.Save.AddSkin(Model.RewardedSkin, true);
                    saveService.SaveGame(success =>
                    {
                        Kilogger.Debug("GAME SAVED AFTER REWARDED SHINY");
                    },true);
                    Hide();
                    
                    // The game camera stays off while the turnaround screen is up. The callback
                    // registered with PrepareIAPUI turns it back on with the water effect and then
                    // opens the end-game UI.
                    GameManager.Instance.GameCamera.enabled = false;
                    UIManager.Instance.TurnaroundScreen.PrepareIAPUI(() =>
                    {
                        UIManager.Instance.GameUI.WaterEffect.Show();
                        GameManager.Instance.GameCamera.enabled = true;
                        UIManager.Instance.ShowEndGameUI();
                    });
                    UIManager.Instance.GameUI.WaterEffect.Hide();
                    UIManager.Instance.TurnaroundScreen.Show(Model.RewardedSkin, false, true);
                }
                else
                {
                    Model.Save.completed = true;
                    // The base gold is saved before any double offer. A watched ad adds the same
                    // amount again, so with goldReward 50 the save gets 50 now and 50 more, and
                    // the second screen shows 100.
                    saveService.Save.AddGold((int) Model.Config.goldReward);
                    saveService.SaveGame(success =>
                    {
                        Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
                    },true);
                    
                    // The doubling choice and its analytics event exist only when a double-reward
                    // ad is available.
                    var displayDoubleReward = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.double_challenge_reward);
                    PointcutEvent doubleRewardEvent = null;
                    if (displayDoubleReward)
                    {
                        doubleRewardEvent = new PointcutEvent()
                        {
                            pointcut = AdsVideoEnum.double_challenge_reward.ToString(),
                            triggered = false,
                            skipped = false
                        };
                    }
                    
                    UIManager.Instance.WinReward.Show((SpinReward)Model.Config.goldReward, displayDoubleReward, (doubled) =>
                    {
                        if (doubled)
                        {
                            doubleRewardEvent.triggered = true;
                            AdsManager.Instance.ShowRewardedAd((completed) =>
                            {
                                if (completed)
                                {
                                    doubleRewardEvent.triggered = true;
                                    
                                    saveService.Save.AddGold((int) Model.Config.goldReward);
                                    saveService.SaveGame(success =>
                                    {
                                        Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
                                    },true);

                                    UIManager.Instance.WinReward.Show((SpinReward) ((int) Model.Config.goldReward * 2), false, (doubledAgain)=>
                                    {
                                        UIManager.Instance.GameUI.AddGolds((int) Model.Config.goldReward * 2);
                                        Hide();
                                        UIManager.Instance.ShowEndGameUI();
                                    });
                                }
                                else
                                {
                                    doubleRewardEvent.skipped = true;
                                    UIManager.Instance.GameUI.AddGolds((int) Model.Config.goldReward);
                                    Hide();
                                    UIManager.Instance.ShowEndGameUI();
                                }
                                Services.GetService<quarefen.services.analytics.AnalyticsService>()
                                    .SendEvent(doubleRewardEvent);
                            }, AdsVideoEnum.double_challenge_reward);
                        }
                        else
                        {
                            Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(doubleRewardEvent);
                            UIManager.Instance.GameUI.AddGolds((int) Model.Config.goldReward);
                            Hide();
                            UIManager.Instance.ShowEndGameUI();
                        }
                    });
                }
            }, 1.75f);
        }

        /// <summary>
        /// Three outcomes. With a free retry, a button is offered for 5 s. With an available ad, an
        /// ad-gated button is offered for 5 s. Otherwise the panel closes after 2.25 s. The
        /// callback receives true only when the player retries, for free or after a completed ad.
        /// </summary>
        public void ShowChallengeEndFailed(Action<bool> callback)
        {
            endPanelFailed.gameObject.SetActive(true);
            retryButton.gameObject.SetActive(false);
            retryButtonNoAd.gameObject.SetActive(false);
            
            UIManager.Instance.GameUI.HidePauseButton();
            
            var challengeEvent = Services.GetService<ChallengeService>().ChallengeEvent;
            var saveService = Services.GetService<SaveService>();
            // Same eligibility rule as the free offer in ShowChallengeButton: lives remaining or
            // the free-retry skin attribute.
            var canRetryForFree = (Model.RemainingLifes > 0 || saveService.Save.HasSkinAttribute(Attribute.retryChallengeForFree));

            if (canRetryForFree)
            {
                if (challengeEvent != null)
                    challengeEvent.buttonShows += 1;
                // Show you have retry after X seconds
                
                this.retryButtonNoAd.gameObject.SetActive(true);
                this.retryButtonNoAd.onClick.RemoveAllListeners();
                this.retryButtonNoAd.onClick.AddListener(() =>
                {
                    endPanelFailed.gameObject.SetActive(false);
                    StopAllCoroutines();
                    callback?.Invoke(true);
                });
                
                retryTimeImageNoAd.DOKill();
                retryTimeImageNoAd.fillAmount = 1;
                retryTimeImageNoAd.color = Color.white;
                // The gauge drains over the same 5 s as the delayed decline below. The colour
                // reaches red halfway through.
                retryTimeImageNoAd.DOFillAmount(0, 5);
                
                retryTimeImageNoAd.DOColor(Color.red, 2.5f).SetEase(Ease.InCubic);
                
                this.DelayInvoke(() =>
                {
                    endPanelFailed.gameObject.SetActive(false);
                    callback?.Invoke(false); // Not retry
                }, 5);
            } 
            else if (AdsManager.Instance.IsAdAvailable(AdsVideoEnum.challenge_retry))
            {
                var pointcutEvent = new PointcutEvent()
                {
                    pointcut = AdsVideoEnum.challenge_retry.ToString(),
                    skipped = false, triggered = false
                };

                if (challengeEvent != null)
                    challengeEvent.buttonShows += 1;
                // Show they have an ad when retry
                this.retryButton.gameObject.SetActive(true);
                this.retryButton.onClick.RemoveAllListeners();
                this.retryButton.onClick.AddListener(() =>
                {
                    endPanelFailed.gameObject.SetActive(false);
                    StopAllCoroutines();
                    pointcutEvent.triggered = true;
                    AdsManager.Instance.ShowRewardedAd((completed) =>
                    {
                        if (completed)
                        {
                            if(challengeEvent != null)
                                challengeEvent.adsCount++;
                            
                            // Refills the lives from the remote configuration, as the ad path of
                            // ShowChallengeButton does.
                            var data = RemoteModels.GetRemoteModel<ChallengesRemoteData>();
                            Model.RemainingLifes = data.ChallengeNumberOfLifes;
                        }
                        else
                        {
                            pointcutEvent.skipped = true;
                        }
                        Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(pointcutEvent);
                        // The ad result decides the retry, so a skipped ad reports false to the
                        // caller.
                        callback?.Invoke(completed);
                    },AdsVideoEnum.challenge_retry);
                });
                
                retryTimeImage.DOKill();
                retryTimeImage.fillAmount = 1;
                retryTimeImage.color = Color.white;
                retryTimeImage.DOFillAmount(0, 5);
                
                retryTimeImage.DOColor(Color.red, 2.5f).SetEase(Ease.InCubic);

                this.DelayInvoke(() =>
                {
                    // Sent when the offer expires, with triggered and skipped both still false.
                    Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(pointcutEvent);
                    endPanelFailed.gameObject.SetActive(false);
                    callback?.Invoke(false); // Not retry
                }, 5);
            }
            else
            {
                // Neither retry path applies, so only the panel is shown before declining.
                retryButton.gameObject.SetActive(false);
                this.DelayInvoke(() =>
                {
                    endPanelFailed.gameObject.SetActive(false);
                    callback?.Invoke(false); // Not retry
                }, 2.25f);
            }
        }
    }
}
