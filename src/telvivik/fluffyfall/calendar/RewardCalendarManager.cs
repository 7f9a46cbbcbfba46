/*
 * Drives the reward calendar popup. Prepare stores the model and asks RewardCalendarService
 * whether a reward is claimable. It then rewires the single shadow button either to dismiss the
 * popup or to claim, and styles each day section by its position relative to rewardIndex.
 * ClaimReward raises OnClaimed, then shows skin rewards on the turnaround screen and treats other
 * reward values as gold amounts shown in the WinReward panel, optionally doubled by a rewarded ad.
 * The skin and gold paths end with Hide and Close, and Close raises OnClosed.
 */
using quarefen.core;
using quarefen.core.remote;
using quarefen.services.analytics;
using quarefen.tools.networking;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.remote;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.calendar
{
	public class RewardCalendarManager : ModelBehaviour<RewardCalendarValue>
	{

		[SerializeField]
		private List<GameObject> TargetObjects;
		[SerializeField]
		private Button shadowButton;
		[SerializeField]
		private Image claimButton;
		[SerializeField]
		private List<RewardCalendarSection> sections;
		[SerializeField]
		private Color highlightedColor;
		[SerializeField]
		private Color higlightedShadowColor;
		[SerializeField]
		private Material hightlightedMaterial;
		[SerializeField]
		private Color normalColor;
		[SerializeField]
		private Color normalShadowColor;
		[SerializeField]
		private Text[] Days;
		[Header("Button")]
		[SerializeField]
		private Color claimButtonMainColor;
		[SerializeField]
		private Color claimButtonShadowColor;
		[SerializeField]
		private Material claimButtonMaterial;
		[SerializeField]
		private Color okButtonMainColor;
		[SerializeField]
		private Color okButtonShadowColor;
		[SerializeField]
		private Material okButtonMaterial;

		public event Action<RewardCalendarValue> OnClaimed;
		public event Action OnClosed;

		/// <summary>
		/// Call before showing the popup so the button and sections match the model. Calling it
		/// again is fine because the shadow button's listeners are cleared first.
		/// </summary>
		public void Prepare(RewardCalendarValue data)
		{
			this.Model = data;
			int rewardIndex = data.rewardIndex;
			bool dayIsReached = Services.GetService<RewardCalendarService>().HasARewardToClaim;
			// Without this, each Prepare call would stack another Hide, Close or ClaimReward on
			// the same click.
			shadowButton.onClick.RemoveAllListeners();
			// With nothing to claim, the button reads OK and a click only hides the popup and
			// raises OnClosed.
			if (!dayIsReached)
			{
				shadowButton.onClick.AddListener(Hide);
				shadowButton.onClick.AddListener(Close);
				Text claimText = claimButton.GetComponentInChildren<Text>();
				claimText.text = DataManager.Instance.Translation.GetTranslation("OK");
				shadowButton.image.color = okButtonShadowColor;
				// A null OK material resets both images to their default material, so a claim
				// material left by an earlier Prepare does not stay on them.
				if (okButtonMaterial == null)
				{
					shadowButton.image.material = null;
					claimButton.material = null;
				}
				else
				{
					shadowButton.image.material = okButtonMaterial;
					claimButton.material = okButtonMaterial;
				}
				claimButton.color = okButtonMainColor;
				claimText.GetComponent<Shadow>().effectColor = okButtonShadowColor;
			}
			else
			{
				// In the claim state the claim material is assigned as is, even when it is null.
				shadowButton.onClick.AddListener(ClaimReward);
				Text claimText = claimButton.GetComponentInChildren<Text>();
				claimText.text = DataManager.Instance.Translation.GetTranslation("CLAIM");
				shadowButton.image.color = claimButtonShadowColor;
				shadowButton.image.material = claimButtonMaterial;
				claimButton.color = claimButtonMainColor;
				claimButton.material = claimButtonMaterial;
				claimText.GetComponent<Shadow>().effectColor = claimButtonShadowColor;
			}

			// Sections before rewardIndex get their Cache shown. The current section is unlocked
			// and highlighted only when a reward is claimable, and later sections are uncovered in
			// normal colors. The last section never gets the highlight or the later-day styling.
			// Example: with 7 sections and rewardIndex 2, sections 0–1 are past, 2 is current, 3–5
			// are later, and 6 is left unchanged.
			for(int i = 0; i < sections.Count;i++)
			{
				if(i < rewardIndex)
				{
					sections[i].IsAvailable(false);
					sections[i].GetComponent<Image>().color = normalColor;
					sections[i].GetComponent<Shadow>().effectColor = normalShadowColor;
				}
				else if(i == rewardIndex)
				{
					if (dayIsReached)
					{
						sections[i].IsAvailable(true);
						if (rewardIndex != (sections.Count - 1))
						{
							var obj = sections[i].GetComponent<Image>();
							obj.color = highlightedColor;
							obj.material = hightlightedMaterial;
							sections[i].GetComponent<Shadow>().effectColor = higlightedShadowColor;
						}
					}
					else
					{
						if (rewardIndex != (sections.Count - 1))
						{
							sections[i].IsAvailable(false);
							var obj = sections[i].GetComponent<Image>();
							obj.color = normalColor;
							obj.material = null;
							sections[i].GetComponent<Shadow>().effectColor = normalShadowColor;
						}
					}
				} 
				else if(i > rewardIndex && i <(sections.Count - 1)){
					sections[i].IsAvailable(true);
					sections[i].GetComponent<Image>().color = normalColor;
					sections[i].GetComponent<Shadow>().effectColor = normalShadowColor;
				}
			}
		}



		/// <summary>
		/// Show and Hide only toggle TargetObjects. They leave listeners and events unchanged.
		/// </summary>
		public void Show()
		{
			foreach (var obj in TargetObjects)
			{
				obj.SetActive(true);
			}
		}

		public void Hide()
		{
			foreach (var obj in TargetObjects)
			{
				obj.SetActive(false);
			}
		}

		/// <summary>
		/// Only raises OnClosed; callers pair it with Hide to also deactivate the view.
		/// </summary>
		public void Close()
		{
			OnClosed?.Invoke();
		}

		/// <summary>
		/// OnClaimed fires before any reward is displayed, so subscribers get the model whichever
		/// branch runs. RewardValue.Error does nothing further and leaves the popup open.
		/// </summary>
		private void ClaimReward()
		{
			OnClaimed?.Invoke(this.Model);
			Skin skin = Model.rewardedSkin;
			RewardCalendarData.RewardValue reward = Model.rewardValue;
			var analyticsService = Services.GetService<AnalyticsService>();
			switch (reward)
			{
				case RewardCalendarData.RewardValue.Error:
					break;
				case RewardCalendarData.RewardValue.Fluffy:
					analyticsService.SendEvent(new CalendarEvent() { doubled = false, goldWon = 0, rewardType = "Fluffy" });
					DisplayWinFluffy(skin);
					break;
				case RewardCalendarData.RewardValue.Shiny:
					analyticsService.SendEvent(new CalendarEvent() { doubled = false, goldWon = 0, rewardType = "Shiny" });
					DisplayWinFluffy(skin);
					break;
				// Any other RewardValue is used as a gold amount: its integer value is cast to
				// SpinReward for display and added as gold.
				default:
					// Without a WinReward panel the popup simply hides and closes, and no gold is
					// added on this path.
					if (UIManager.Instance != null && UIManager.Instance.WinReward != null)
					{
						var remoteConfig = RemoteModels.GetRemoteModel<CalendarRemoteData>();
						// Doubling is offered only when remote config allows it and a
						// calendar_double_reward ad is ready.
						bool canDouble = remoteConfig.CanDoubleCalendarReward && AdsManager.Instance.IsAdAvailable(AdsVideoEnum.calendar_double_reward);
						UIManager.Instance.WinReward.Show((SpinReward)reward, canDouble, (bool rewardDoubled) =>
						{
							// The on-screen gold counter is updated only if one exists in the
							// scene, and the base amount is added whether or not the player
							// doubles.
							GoldMainMenuManager gold = UnityEngine.GameObject.FindObjectOfType<GoldMainMenuManager>();
							if (gold != null)
							{
								gold.AddGolds((int)reward);
							}
							// Choosing to double leaves Hide and Close to WatchAdToDoubleReward.
							// On declining, a not-triggered pointcut is logged only when doubling
							// was offered.
							if (rewardDoubled)
							{
								WatchAdToDoubleReward(reward);
							}
							else
							{
								if (canDouble)
								{
									analyticsService.SendEvent(new PointcutEvent() { pointcut = AdsVideoEnum.calendar_double_reward.ToString(),skipped = false,triggered = false});
								}
								analyticsService.SendEvent(new CalendarEvent() { doubled = false, goldWon = (int)reward, rewardType = "Gold" });
								
								Hide();
								Close();
							}
						});
					}
					else
					{
						Hide();
						Close();
					}
					break;
			}

			
		}

		/// <summary>
		/// Disables the UI camera while the turnaround screen shows the skin. The callback given to
		/// PrepareIAPUI turns the camera back on and raises OnClosed.
		/// </summary>
		private void DisplayWinFluffy(Skin skin)
		{
			UIManager.Instance.UICamera.Disable();
			UIManager.Instance.TurnaroundScreen.PrepareIAPUI(() =>
			{
				UIManager.Instance.UICamera.Enable();
				Close();
			});
			Hide();
			UIManager.Instance.TurnaroundScreen.Show(skin, false, true);
		}


		/// <summary>
		/// Needs connectivity before showing the ad. When offline, a popup explains this, and
		/// pressing OK logs an undoubled gold event and closes.
		/// </summary>
		private void WatchAdToDoubleReward(RewardCalendarData.RewardValue reward)
		{
			var analyticsService = Services.GetService<AnalyticsService>();
			if (InternetConnectivityChecker.Instance.IsConnectedToInternet)
			{
				// On success, an extra amount equal to the base is added to the save and saved,
				// then WinReward shows twice the value. For example, a reward of 50 logs goldWon
				// 100 and saves 50 more. A failed ad logs skipped=true and closes without extra
				// gold.
				AdsManager.Instance.ShowRewardedAd((success) =>
				{
					if (success)
					{
						analyticsService.SendEvent(new CalendarEvent() { doubled = true, goldWon = ((int)reward) * 2, rewardType = "Gold" });
						analyticsService.SendEvent(new PointcutEvent() { pointcut = AdsVideoEnum.calendar_double_reward.ToString(),skipped = false,triggered = true});
						var saveService = Services.GetService<SaveService>();
						saveService.Save.AddGold((int)reward);
						saveService.SaveGame((successSave) =>
						{
							Kilogger.Debug($"GAME SAVED AFTER DOUBLE REWARD :{successSave}");
						}, true);
						UIManager.Instance.WinReward.Show((RewardCalendarData.RewardValue)((int)reward * 2), (doubleReward) =>
						{
							GoldMainMenuManager gold = UnityEngine.GameObject.FindObjectOfType<GoldMainMenuManager>();
							if (gold != null)
							{
								// Adds the base amount again so the counter matches the extra gold
								// just saved.
								gold.AddGolds((int)reward);
							}
							Hide();
							Close();
						});
					}
					else
					{
						analyticsService.SendEvent(new CalendarEvent() { doubled = false, goldWon = ((int)reward), rewardType = "Gold" });
						analyticsService.SendEvent(new PointcutEvent() { pointcut = AdsVideoEnum.calendar_double_reward.ToString(),skipped = true,triggered = true});
						Hide();
						Close();
					}
				}, AdsVideoEnum.calendar_double_reward);
			}
			else
			{
				UIManager.Instance.Popup.DisplayPopup(
					DataManager.Instance.Translation["NO INTERNET"],
					DataManager.Instance.Translation["OK"],
					() =>
					{
						analyticsService.SendEvent(new CalendarEvent() { doubled = false, goldWon = ((int)reward), rewardType = "Gold" });
						Hide();
						Close();
					});
			}
		}
	}
}
