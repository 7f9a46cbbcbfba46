/*
 * Runs the gacha screen. Init clears every button and listener, then picks a free, first-time or
 * paid setup that shows one push button and wires it, along with the control panel touches, to
 * PushGatcha and ReleaseGatcha. While the button is held, UpdateCoroutine moves the lever along a
 * curve and fills the water and glass values on GatchaManager. When glass reaches 1 it calls
 * GatchaManager.GlassFull. Clicking the glass button draws a skin, records it in gatchaEvent and
 * shows the turnaround screen, whose callbacks reset, retry, open the gallery or start a game
 * after sending analytics.
 */
using System;
using System.Collections;
using quarefen.core;
using quarefen.talvetia.commons;
using quarefen.services.analytics;
using quarefen.tools.networking;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckcards;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.rainbowday;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gatcha
{
	public class GatchaMenuManager : MonoBehaviour
	{
		[Header("Panels")] [SerializeField] private Animator         menuAnimator;
		[SerializeField]                    private GalleryControlPanel controlPanel;
		[SerializeField]                    private GatchaManager    gatchaManager;

		private SaveService saveService;

		/// <summary>
		/// Gates the Escape key; turned off once the result screen is shown and back on by Init and
		/// ResetGatcha.
		/// </summary>
		private                         bool            canBackButton = false;
		/// <summary>
		/// Survives Init calls because it is only created when null, so a retry keeps the same
		/// event and fills its second-result fields.
		/// </summary>
		private GatchaEvent             gatchaEvent;
		private PointcutEvent           goldPointcutEvent = null;
		/// <summary>
		/// Passed to GlassClicked on a retry run; null on a normal run.
		/// </summary>
		private              Skin                   previouslyWonSkin;
 
		
		[Header("Gold")] [SerializeField] private Text gold;

		[Header("Gatcha Buttons")] [SerializeField] private LongPressEventTrigger pushButton;
		[SerializeField] private Button                      noGoldGatchaButton;
		[SerializeField] private Button                      earnGoldGatchaButton;
		[SerializeField] private LongPressEventTrigger       rainbowPushButton;
		[SerializeField] private LongPressEventTrigger       freePushButton;
		[SerializeField] private LongPressEventTrigger       freeRainbowPushButton;

		[Header("Other Buttons")] [SerializeField] private Button backToMenuButton;
		[SerializeField]                           private Button glassButton;
		
		/// <summary>
		/// Seconds for the lever progress to go from 0 to 1; with 2 and 60 fps, time gains about
		/// 0.0083 per frame.
		/// </summary>
		[Header("Animation")] [SerializeField] [Range(0, 5)] private float          completeTime              = 2f;
		/// <summary>
		/// Delay in seconds between each one-gold step of the RemoveGold countdown.
		/// </summary>
		[SerializeField]                                     [Range(0, 1)] private float          goldRemovalAnimationSpeed = 0.1f;	
		private                                                                    bool           isPushed;
		/// <summary>
		/// Normalised lever progress, clamped to 0..1 and fed through leverAnimationCurve.
		/// </summary>
		private                                                                    float          time;
		[SerializeField]                                     private               AnimationCurve leverAnimationCurve;
		/// <summary>
		/// Holds the FlushCompleted coroutine so ResetGatcha and RetryGatcha can stop it.
		/// </summary>
		private                                                                    Coroutine      GatchaCoroutine;
		/// <summary>
		/// Stops UpdateCoroutine from calling GlassFull again on later frames while glass stays at
		/// 1; cleared by Init.
		/// </summary>
		private                                                                    bool           isPerformingGatchaAnim;

		private        bool freeGatcha      = false;
		private        bool canRetry        = false;
		private        Skin wonSkin;
		private        Coroutine updateCoroutine;
		/// <summary>
		/// True while a rewarded ad is pending, which makes GoToMenu do nothing.
		/// </summary>
		private        bool AdButtonClicked = false;
		/// <summary>
		/// Animator bool parameter that slides the menu in (true) or out (false).
		/// </summary>
		private static string isIn          = "isIN";

		private void Awake()
		{
		}

		public void Init(bool freeGatcha = false, bool canRetry = true, bool FTUE = false,Skin previousSkin = null)
		{
			saveService = Services.GetService<SaveService>();
			// Created only when null, so the free flag of a reused event stays as first set.
			if (gatchaEvent == null)
			{
				gatchaEvent = new GatchaEvent();
				gatchaEvent.isFree = freeGatcha;
			}
			previouslyWonSkin = previousSkin;

			isPerformingGatchaAnim = false;
			this.freeGatcha        = freeGatcha;
			this.canRetry          = canRetry;
			
			// Handlers are removed before the mode setup adds them again, so repeated Init calls
			// never stack duplicate subscriptions.
			controlPanel.OnTouch -= PushGatcha;
			controlPanel.OnEndTouch -= ReleaseGatcha;

			// Every button is hidden and stripped of listeners, so only the one the chosen mode
			// enables is live.
			backToMenuButton.gameObject.SetActive(false);
			backToMenuButton.onClick.RemoveAllListeners();
			
			noGoldGatchaButton.gameObject.SetActive(false);
			rainbowPushButton.gameObject.SetActive(false);
			rainbowPushButton.onPressStarted.RemoveAllListeners();
			rainbowPushButton.onPressStopped.RemoveAllListeners();
			freeRainbowPushButton.gameObject.SetActive(false);
			freeRainbowPushButton.onPressStarted.RemoveAllListeners();
			freeRainbowPushButton.onPressStopped.RemoveAllListeners();
			pushButton.gameObject.SetActive(false);
			pushButton.onPressStarted.RemoveAllListeners();
			pushButton.onPressStopped.RemoveAllListeners();
			freePushButton.gameObject.SetActive(false);
			freePushButton.onPressStarted.RemoveAllListeners();
			freePushButton.onPressStopped.RemoveAllListeners();
			earnGoldGatchaButton.gameObject.SetActive(false);
			earnGoldGatchaButton.onClick.RemoveAllListeners();
			
			glassButton.gameObject.SetActive(false);

			// A free run takes priority over FTUE; any other case is the paid run.
			if (freeGatcha)
				InitFreeGatcha();
			else if (FTUE)
				InitFTUEGatcha();
			else
				InitPayGatcha();

			gatchaManager.Init(freeGatcha);

			// Started once and then reused by later Init calls.
			if (updateCoroutine == null)
			{
				updateCoroutine = StartCoroutine(UpdateCoroutine());
			}

			canBackButton = true;
		}

		private void InitPayGatcha()
		{
			gold.gameObject.SetActive(true);
			gold.text = $"{saveService.Save.Gold} G";
			menuAnimator.SetBool(isIn, true);

			// Without enough gold, the player gets either an ad button or a disabled-looking
			// no-gold button, both labelled with the shortfall; if the cost were 100 and gold 60,
			// the label gets "40".
			if (!saveService.Save.CanSpend(GatchaManager.GATCHA_COST))
			{
				if (AdsManager.Instance.IsAdAvailable(AdsVideoEnum.mainmenu_gold_to_gatcha))
				{
					goldPointcutEvent = new PointcutEvent() {pointcut = AdsVideoEnum.mainmenu_gold_to_gatcha.ToString()};
					
					earnGoldGatchaButton.gameObject.SetActive(true);
					earnGoldGatchaButton.onClick.AddListener(EarnGoldAd);
					var amountMissing = (GatchaManager.GATCHA_COST - saveService.Save.Gold);
					var gatchaText = earnGoldGatchaButton.GetComponentInChildren<Text>();
					gatchaText.text = DataManager.Instance.Translation.GetTranslation("X GOLD REMAINING",new []{amountMissing.ToString()});
				}
				else
				{
					noGoldGatchaButton.gameObject.SetActive(true);
					var amountMissing = (GatchaManager.GATCHA_COST - saveService.Save.Gold);
					var noGatchaText = noGoldGatchaButton.GetComponentInChildren<Text>();
					noGatchaText.text = DataManager.Instance.Translation.GetTranslation("X GOLD REMAINING",new []{amountMissing.ToString()});
				}
			}
			else
			{
				// Rainbow day swaps in the rainbow variant of the push button; both drive the same
				// handlers.
				var btn = RainbowDayManager.Instance.IsRainbowDay ? rainbowPushButton : pushButton;
				btn.gameObject.SetActive(true);
				btn.onPressStarted.AddListener(PushGatcha);
				btn.onPressStopped.AddListener(ReleaseGatcha);
				controlPanel.OnTouch += PushGatcha;
				controlPanel.OnEndTouch += ReleaseGatcha;
			}

			backToMenuButton.gameObject.SetActive(true);
			backToMenuButton.onClick.AddListener(GoToMenu);


			gold.enabled = true;
			glassButton.gameObject.SetActive(false);
			gatchaManager.Glass = 0;

			// Callbacks in order: OK resets, gallery opens with the won skin, retry rerolls, play
			// equips the skin.
			UIManager.Instance.TurnaroundScreen.PreparePaidGatchaUI(() =>
				{
					ResetGatcha();
				},
				() =>
				{
					GoToGallery(wonSkin);
				}, () => { RetryGatcha(); },
				() => { UseSkinAndPlay(wonSkin); });
		}

		private void InitFTUEGatcha()
		{
			gold.gameObject.SetActive(true);
			gold.text = $"{saveService.Save.Gold} G";
			menuAnimator.SetBool(isIn, true);

			// No gold check here: the first-time run always gets a working push button.
			var btn = RainbowDayManager.Instance.IsRainbowDay ? rainbowPushButton : pushButton;
			btn.gameObject.SetActive(true);
			btn.onPressStarted.AddListener(PushGatcha);
			btn.onPressStopped.AddListener(ReleaseGatcha);
			controlPanel.OnTouch += PushGatcha;
			controlPanel.OnEndTouch += ReleaseGatcha;

			gold.enabled = true;
			gatchaManager.Glass = 0;

			// The only callback returns to the main menu.
			UIManager.Instance.TurnaroundScreen.PrepareFTUEGatchaUI(() =>
			{
				ApplicationManager.Instance.LoadMainMenu();
			});
		}

		private void InitFreeGatcha()
		{
			gold.gameObject.SetActive(false);
			menuAnimator.SetBool(isIn, true);

			var btn = RainbowDayManager.Instance.IsRainbowDay ? freeRainbowPushButton : freePushButton;
			btn.gameObject.SetActive(true);
			btn.onPressStarted.AddListener(PushGatcha);
			btn.onPressStopped.AddListener(ReleaseGatcha);
			controlPanel.OnTouch += PushGatcha;
			controlPanel.OnEndTouch += ReleaseGatcha;

			glassButton.gameObject.SetActive(false);
			gatchaManager.Glass = 0;

			// canRetry chooses the screen with a retry callback; a retry run passes false, so it
			// gets the free screen with no retry.
			if (canRetry)
				UIManager.Instance.TurnaroundScreen.PreparePaidGatchaUI(() =>
					{
						ResetGatcha();
					},
					() =>
					{
						GoToGallery(wonSkin);
					}, () => { RetryGatcha(); },
					() => { UseSkinAndPlay(wonSkin); });
			else
				UIManager.Instance.TurnaroundScreen.PrepareFreeGatchaUI(() =>
					{
						ResetGatcha();
					},
					() =>
					{
						GoToGallery(wonSkin);
					}, () => { UseSkinAndPlay(wonSkin); });
		}

		private void Update()
		{
			//android back button 
			if (Input.GetKeyUp(KeyCode.Escape) && canBackButton)
			{
				backToMenuButton.onClick.Invoke();
			}
		}

		IEnumerator UpdateCoroutine()
		{
			while (true)
			{
				// Runs once per frame after rendering, for as long as this component lives.
				yield return new WaitForEndOfFrame();

				// Filling happens only while held and before the glass is full; otherwise the
				// lever eases back.
				if (isPushed && gatchaManager.Glass < 1)
				{
					time += Time.deltaTime / completeTime;
					time =  Mathf.Clamp(time, 0f, 1f);
					var sliderValue = leverAnimationCurve.Evaluate(time);
					gatchaManager.SetLevier(sliderValue);


					// While held, water rises only when the lever is past 0.9 and is capped at
					// 0.4, so it stays in this branch; once water reaches 0.3, glass gains 1 per
					// second, so about a second near full lever fills it.
					if (gatchaManager.Water <= 0.4f)
					{
						if (sliderValue > 0.9)
						{
							gatchaManager.Water += Time.deltaTime;
							if (gatchaManager.Water >= 0.4f)
							{
								gatchaManager.Water = 0.4f;
							}

							if (gatchaManager.Water >= 0.3f)
							{
								float newGlass = gatchaManager.Glass + Time.deltaTime * 1;
								gatchaManager.Glass = Mathf.Clamp(newGlass, 0, 1);
							}
						}
					}
					else
					{
						// Reached when a release let water pass 0.4: water keeps rising, glass
						// grows while water is under 0.7, and water wraps to 0 after 1.
						gatchaManager.Water += Time.deltaTime;
						if (gatchaManager.Water < 0.7f)
						{
							gatchaManager.Glass += Time.deltaTime * 1;
						}

						if (gatchaManager.Water > 1)
						{
							gatchaManager.Water = 0;
						}
					}
				}
				else
				{
					// Released: the lever eases back at the same rate it advanced.
					time -= Time.deltaTime / completeTime;
					time =  Mathf.Clamp(time, 0f, 1f);
					gatchaManager.SetLevier(leverAnimationCurve.Evaluate(time));
					// Water already flowing keeps rising to 1 and then resets to 0, adding glass
					// while it is between 0.3 and 0.6.
					if (gatchaManager.Water > 0)
					{
						gatchaManager.Water += Time.deltaTime;
						if (gatchaManager.Water > 0.3f && gatchaManager.Water < 0.6f)
						{
							float newGlass = gatchaManager.Glass + Time.deltaTime * 1;
							gatchaManager.Glass = Mathf.Clamp(newGlass, 0, 1);
						}

						if (gatchaManager.Water > 1)
						{
							gatchaManager.Water = 0;
						}
					}
				}

				if (gatchaManager.Glass >= 1 && !isPerformingGatchaAnim)
				{
					// Clears isPushed so the lever returns even if the button is still held.
					isPushed               = false;
					isPerformingGatchaAnim = true;
					gatchaManager.GlassFull();
				}
			}
		}

		//------------ Button events

		private void EarnGoldAd()
		{

			// Set before the ad so Escape or the back button cannot leave mid-ad.
			AdButtonClicked = true;
			
			if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
				AdsManager.Instance.ShowRewardedAd((success) =>
				{
					
					AdButtonClicked = false;
					
					// A finished ad logs the pointcut as not skipped and launches the lucky card
					// mini game for gold.
					if (success)
					{
						if (goldPointcutEvent != null)
						{
							goldPointcutEvent.skipped   = false;
							goldPointcutEvent.triggered = true;
							Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
						}
						goldPointcutEvent = null;

						LuckyCardLauncher.LaunchMiniGame((reward) =>
						{
							var analyticsService = Services.GetService<AnalyticsService>();
							analyticsService.SendEvent(new CardsEvent() {goldWon = (int) reward});

							// An error reward adds no gold, but the reward screen still shows g20;
							// both paths unload the mini game after 0.3 s and re-run Init to
							// recheck gold.
							if (reward != SpinReward.error)
							{
								saveService.Save.AddGold((int) reward);

								saveService.SaveGame(saveSuccess => { Kilogger.Debug("SAVE GAME AFTER AD WATCH : " + saveSuccess); });
								StartCoroutine(DelayCall(() => { LuckyCardLauncher.UnloadMiniGame(); }, 0.3f));

								UIManager.Instance.WinReward.Show(reward, false, (doubleReward) => { Init(false, true); });
							}
							else
							{
								StartCoroutine(DelayCall(() => { LuckyCardLauncher.UnloadMiniGame(); }, 0.3f));
								UIManager.Instance.WinReward.Show(SpinReward.g20, false, (doubleReward) => { Init(false, true); });
							}
						});
					}
					else
					{
						// A skipped or failed ad logs the pointcut as skipped and rebuilds the
						// screen.
						if (goldPointcutEvent != null)
						{
							goldPointcutEvent.skipped   = true;
							goldPointcutEvent.triggered = true;
							Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
						}
						goldPointcutEvent = null;

						Init();
					}
				}, AdsVideoEnum.mainmenu_gold_to_gatcha);
			else
			{
				AdButtonClicked = false;
				// With no connection the ad is never requested; closing the popup rebuilds the
				// screen.
				UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"],
					() => { Init(); });
			}
		}

		IEnumerator DelayCall(Action a, float time)
		{
			// Realtime wait, so the delay ignores Time.timeScale.
			yield return new WaitForSecondsRealtime(time);
			a.Invoke();
		}

		private void GoToMenu()
		{
			if (!AdButtonClicked)
			{
				if ( goldPointcutEvent != null)
				{
					// Sends the ad pointcut only if the ad button was shown and not used.
					Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
					
				}
				ApplicationManager.Instance.LoadMainMenu();
			}
		}

		private void GoToGallery(Skin skin)
		{
			if (goldPointcutEvent != null)
			{
				Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
			}
			Services.GetService<AnalyticsService>().SendEvent(gatchaEvent);
			ApplicationManager.Instance.OpenMainMenuToGallery(skin);
		}

		private void PushGatcha()
		{
			isPushed = true;
		}

		private void ReleaseGatcha()
		{
			isPushed = false;
		}

		public void GlassFull()
		{
			// Slides the menu out, offers the glass button and, on paid runs, starts the gold
			// countdown from the current balance.
			menuAnimator.SetBool(isIn, false);
			StartCoroutine(DisplayGlassButton());
			if (!freeGatcha)
			{
				StartCoroutine(RemoveGold(saveService.Save.Gold));
			}
		}

		private IEnumerator RemoveGold(int startGold)
		{
			// Runs cost + 1 steps, from i = 0 to cost; with 150 gold and a cost of 100, the label
			// goes 150G, 149G … 50G. Only the label changes here.
			for (int i = 0; i <= GatchaManager.GATCHA_COST; i++)
			{
				yield return new WaitForSeconds(goldRemovalAnimationSpeed);
				gold.text = $"{startGold - i}G";
			}
		}

		private IEnumerator DisplayGlassButton()
		{
			// Waits a frame before showing the button and adding its listener.
			yield return new WaitForEndOfFrame();
			glassButton.gameObject.SetActive(true);
			glassButton.onClick.AddListener(GlassButtonClicked);
		}

		private void GlassButtonClicked()
		{
			// The listener is removed first, so a second click cannot draw twice.
			glassButton.onClick.RemoveAllListeners();
			glassButton.gameObject.SetActive(false);

			// Fills wonSkin through out, which the turnaround callbacks read later.
			var isNewOrNewlyShiny = gatchaManager.GlassClicked(out wonSkin, freeGatcha, out var isNew, out var isShiny, previouslyWonSkin);

			GatchaCoroutine = StartCoroutine(FlushCompleted(isNewOrNewlyShiny));
			// reroll is set only by RetryGatcha, so the second draw goes in the second fields; a
			// first draw marks the second slot "Empty".
			if (gatchaEvent.reroll)
			{
				gatchaEvent.secondFluffy = wonSkin.name;
				gatchaEvent.secondFluffyNew = isNewOrNewlyShiny;
				gatchaEvent.secondFluffyShiny = isShiny;
			}
			else
			{
				gatchaEvent.firstFluffy = wonSkin.name;
				gatchaEvent.firstFluffyNew = isNewOrNewlyShiny;
				gatchaEvent.firstIsShiny = isShiny;
				gatchaEvent.secondFluffy = "Empty";
				gatchaEvent.secondFluffyNew = false;
				gatchaEvent.secondFluffyShiny = false;
			}

		}

		private IEnumerator FlushCompleted(bool isNewOrNewlyShiny)
		{
			yield return new WaitForEndOfFrame();
			// Hides gold and blocks Escape while the result screen is open.
			gold.enabled  = false;
			canBackButton = false;
			UIManager.Instance.TurnaroundScreen.Show(wonSkin, canRetry, isNewOrNewlyShiny);
		}

		private void ResetGatcha()
		{
			if (goldPointcutEvent != null)
			{
				Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
			}
			Services.GetService<AnalyticsService>().SendEvent(gatchaEvent);
			// Cleared after sending, so the next Init builds a fresh event.
			gatchaEvent = null;
			
			canBackButton = true;
			// Relies on GlassButtonClicked having set GatchaCoroutine first.
			StopCoroutine(GatchaCoroutine);
			gatchaManager.OkClicked();
			Init();
		}

		private void RetryGatcha()
		{
			StopCoroutine(GatchaCoroutine);
			gatchaManager.OkClicked();
			// Releases the current skin before rerolling, then re-inits as a free run with no
			// further retry and the current skin as the previous one.
			gatchaManager.ReleaseFluffy(wonSkin);
			gatchaEvent.reroll = true;
			Init(true, false,false,wonSkin);
		}

		private void UseSkinAndPlay(Skin wonskin)
		{
			if (goldPointcutEvent != null)
			{
				Services.GetService<AnalyticsService>().SendEvent(goldPointcutEvent);
			}
			// Sends both events, then equips the won skin through the save and starts the game.
			Services.GetService<AnalyticsService>().SendEvent(gatchaEvent);
			gatchaEvent = null;
			
			saveService.Save.SetCurrentSkin(wonSkin.guid);
			ApplicationManager.Instance.StartGame();
		}
	}
}
