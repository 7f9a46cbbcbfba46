/*
 * Shows a purchasable bundle as a popup: setting the model builds one row per skin plus an
 * optional gold row, and Show animates the popup in, starts a countdown to the bundle's end date
 * and polls Escape. Buying checks connectivity and store readiness before handing the bundle to
 * IAPManager. On success the popup closes and RewardProcess presents each skin in turn on the
 * turnaround screen before granting gold. Close stops every running coroutine, so the countdown
 * and Escape polling end with it.
 */
using System;
using System.Collections;
using quarefen;
using quarefen.core;
using quarefen.tools.networking;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace telvivik.fluffyfall.bundles
{
	public class BundlePopup: ModelBehaviour<Bundle>
	{
		private static BundlePopup instance = null;
		/// <summary>
		/// Falls back to a scene search when Awake has not run yet or the stored instance was
		/// destroyed, since Unity's bool check treats destroyed objects as false.
		/// </summary>
		public  static BundlePopup Instance
		{
			get
			{
				if(!instance)
				{
					instance = FindObjectOfType<BundlePopup>();
				}
				return instance;
			}
		}
		
		[Header("Anim")]
		[SerializeField] private Animator animator = null;
		[Header("Ui")]
		[SerializeField] private GameObject canvas = null;
		[SerializeField] private Transform popup = null;
		[SerializeField] private Image background = null;
		[SerializeField] private Transform background_star = null;
		[SerializeField] private Transform background_halo = null;
		[SerializeField] private Button buyButton = null;
		[SerializeField] private Button closeButton = null;
		[SerializeField] private Transform bundleElementsParent = null;
		[SerializeField] private BundleElement bundleElementTemplate = null;
		[SerializeField] private Text endText = null;
		[SerializeField] private Text priceText = null;

		private void Awake()
		{
			instance = this;

			canvas.SetActive(false);

			buyButton.onClick.AddListener(BuyBundle);
			closeButton.onClick.AddListener(Close);
		}

		protected override void OnModelSet()
		{
			priceText.text = IAPManager.Instance.GetProductPrice(Model);

			bool selected = true;
			int index      = 0;

			// Clearing first keeps rows from piling up when the model is set more than once.
			bundleElementsParent.DestroyAllChildren();
			foreach(string skinId in Model.skinsId)
			{
				Skin skin = DataManager.Instance.Skins[skinId];
				BundleElement element = Instantiate(bundleElementTemplate, bundleElementsParent, false);
				// Only the first row starts selected; the parity flag alternates rows, e.g. three
				// skins give even, odd, even.
				element.Init(skin, selected, (index % 2 == 0));
				selected = false;
				index++;
			}

			if(Model.goldAmount > 0)
			{
				BundleElement element = Instantiate(bundleElementTemplate, bundleElementsParent, false);
				// The gold row continues the same index and is selected only when the bundle has
				// no skins, e.g. after three skins it gets index 3, odd and unselected.
				element.Init(Model.goldAmount, selected, (index % 2 == 0));
			}
		}
		
		public void Show()
		{
			// Back navigation stays blocked until Close sets this flag to true again.
			UIManager.Instance.canBackButton = false;

			this.DelayInvoke(() =>
			{
				//display the popup

				Model.WasShownInThisSession = true;
				
				// Measured against local time, so a past end date gives a negative span.
				TimeSpan timeLeft = Model.config.BundleEndDate - DateTime.Now;
				StartCoroutine(UpdateTimeLeftCoroutine(timeLeft));
	
				StartCoroutine(GetBackButtonCoroutine());

				// Scales and alpha are reset to zero before the tweens start, so each showing
				// grows in from nothing even after an earlier Close left other values.
				background_star.transform.localScale = Vector3.zero;
				background_halo.transform.localScale = Vector3.zero;
				popup.localScale = Vector3.zero;
				background.color = background.color.CopySetA(0f);

				background_star.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
				background_halo.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);

				canvas.gameObject.SetActive(true);
				animator.SetTrigger("Show");
				
				popup.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
				background.DOFade(1f, 0.4f).SetEase(Ease.OutBack);
				
			}, 0.05f);
		}

		/// <summary>
		/// Checks once per frame and runs until Close calls StopAllCoroutines.
		/// </summary>
		private IEnumerator GetBackButtonCoroutine()
		{
			while(true)
			{
				if(UnityEngine.Input.GetKeyUp(KeyCode.Escape))
				{
					Close();
				}
				yield return null;
			}
		}
	
		private void BuyBundle()
		{
			if(!InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"],
                    DataManager.Instance.Translation["OK"],
                    () =>
                    {
                    });
                return;
            }

			if(!IAPManager.Instance.IsInitialized())
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["SHOP ERROR"],
                    DataManager.Instance.Translation["OK"],
                    () =>
                    {
                    });
                return;
            }

			// The loading overlay stays up until OnBought hides it, whatever the result.
			UIManager.Instance.Popup.DisplayLoading(DataManager.Instance.Translation["IAP PROCESSING"]);
			IAPManager.Instance.BuyBundle(Model, OnBought);
		}

		private void OnBought(bool transactionOk, Bundle bundle)
        {
            UIManager.Instance.Popup.HideLoading();

            if (transactionOk)
            {
				Close();
				// Rewards start at skin index 0 only after a confirmed transaction.
				RewardProcess(0);
				
			}
            else
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["IAP CANCELED"],
                    DataManager.Instance.Translation["OK"],
                    () =>
                    {
                    });
            }
		}

		/// <summary>
		/// Steps through skins one at a time: the delegate given to PrepareIAPUI restores the menu
		/// and camera, then moves to the next index. With two skins and 100 gold, indices 0 and 1
		/// show skins, and index 2 reaches the gold branch.
		/// </summary>
		private void RewardProcess(int skinIndex)
		{
			if(skinIndex >= Model.skinsId.Count)
			{
				if(Model.goldAmount > 0)
				{
					UIManager.Instance.WinReward.Show(Model.goldAmount);
					// Gold is added to the menu counter only when such a manager exists in the
					// scene; the reward screen is shown either way.
					GoldMainMenuManager mainMenuManager = FindObjectOfType<GoldMainMenuManager>();
					if(mainMenuManager != null)
					{
						mainMenuManager.AddGolds(Model.goldAmount);
					}
				}
				
				return;
			}

			Skin skin = DataManager.Instance.Skins[Model.skinsId[skinIndex]];
			
			UIManager.Instance.TurnaroundScreen.PrepareIAPUI(delegate{
				UIManager.Instance.MainMenu.Enable();
				UIManager.Instance.UICamera.Enable();

				skinIndex++;
				RewardProcess(skinIndex);
			});
			
			// The menu and UI camera stay disabled while a skin is presented.
			UIManager.Instance.UICamera.Disable();
			UIManager.Instance.MainMenu.Disable();
			UIManager.Instance.TurnaroundScreen.Show(skin, false, true);
		}

		private void Close()
		{
			StopAllCoroutines();
			UIManager.Instance.canBackButton = true;

			background.DOFade(0f, 0.05f);
			background_star.transform.DOScale(Vector3.zero, 0.05f);
			background_halo.transform.DOScale(Vector3.zero, 0.05f);

			// The canvas is hidden only once the popup has shrunk, so the short fade stays
			// visible.
			popup.DOScale(0f, 0.05f).OnComplete(() =>{
				canvas.gameObject.SetActive(false);
			});
		}
	
		private IEnumerator UpdateTimeLeftCoroutine(TimeSpan timeLeft)
		{
			// End dates over 100 days away hide the countdown entirely.
			if(timeLeft.Days > 100)
			{
				endText.enabled = false;
				yield break;
			}
			else
			{
				endText.enabled = true;
			}

			while(true)
			{
				if(timeLeft.Days > 0)
				{
					// Whole days are rounded up for display, e.g. 2 days 5 hours shows 3.
					endText.text    =  DataManager.Instance.Translation.GetTranslation("TIME TO BUNDLE END DAYS", 
																			(timeLeft.Days+1).ToString());
				}
				else
				{
					endText.text    =  DataManager.Instance.Translation.GetTranslation("TIME TO BUNDLE END", 
																					  timeLeft.Hours.ToString("d2") + ":" +
																					  timeLeft.Minutes.ToString("d2") + ":" + 
																					  timeLeft.Seconds.ToString("d2"));
				}
				
				// WaitForSeconds uses scaled time, so the countdown follows Time.timeScale rather
				// than the wall clock.
				yield return new WaitForSeconds(1f);

				timeLeft = timeLeft.Subtract(new TimeSpan(0, 0, 1));
				// Counting stops once the span drops below zero; the last text shown stays.
				if(timeLeft < TimeSpan.Zero)
				{
					timeLeft = TimeSpan.Zero;
					yield break;
				}
			}
		}
	}
}
