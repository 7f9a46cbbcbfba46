/*
 * Drives the gallery screen, where the player browses skins one theme at a time, picks an owned
 * skin to start a game, or buys one with gold or an in-app purchase. The gallery world raises
 * change, move and tap events. This controller turns them into the state of the name panel, the
 * select button, the challenge button and the buy buttons. A theme change from the themes panel
 * repopulates the world. The back button's listeners are swapped as the screen moves between
 * browsing, preview and purchase popups, and RemapBackButton restores the right one. Skins seen
 * while still new are gathered in skinsToOld and marked old later, and the save is written when
 * the screen hides.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using quarefen.core;
using quarefen.talvetia.commons;
using quarefen.tools.networking;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.gallery;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using telvivik.fluffyfall.world;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class GalleryScreenController : HideableUI
    {
        [Header("Gallery world")]
        [SerializeField] private Transform galleryCameraPos;
        [SerializeField] private GalleryWorldManager galleryWorld;

        [Header("Gallery UI")]
        [SerializeField] private Animator menuAnimator;
        [SerializeField] private BuySecondaryButton secondaryBuyButton;
        [SerializeField] private Button backButton;
        [SerializeField] private Button selectButton;
        /// <summary>
        /// True from EnterPreview until ExitPreview. RemapBackButton and OnThemeChanged read it to
        /// choose between leaving preview and going back to the menu.
        /// </summary>
        private bool isInPreview                                = false;
                       /// <summary>
                       /// The animator parameter is hashed once. It is set true while the screen is
                       /// shown and false on hide and during a completed purchase.
                       /// </summary>
                       private static int MENU_IN                           = Animator.StringToHash("isIN");
        [SerializeField] private Text fluffiesCounter;
        [SerializeField] private Text rainbowCount;

        [SerializeField] private GalleryThemes themesPanel;
       [SerializeField] private BuyButton buyButton;

        [SerializeField] private Color iapButtonColor;
        [SerializeField] private Color goldButtonColor;

        [Header("Fluffy display")]
        [SerializeField] private FluffyGalleryController galleryFluffyTemplate;
        [SerializeField] private GalleryFluffyNamePanel namePanel;
        private SaveService saveService;

        private bool preventThemeChangeFromGallery  = false;


        [Header("Challenges settings")]
        [SerializeField] ChallengeGalleryButton challengeButton = null;

        public Transform GalleryCamPos
        {
            get { return galleryCameraPos; }
        }

        public GalleryWorldManager GalleryWorld
        {
            get { return galleryWorld; }
        }

        private void Start ()
        {
            this.saveService    = Services.GetService<SaveService>();

            // Picking a skin clears the new badges of the skins queued so far. It does not empty
            // the set, so DoHide marks the same skins again before clearing it.
            selectButton.onClick.AddListener (delegate ()
            {
                #region clear new badges
                foreach (var skin in skinsToOld)
                {
                    saveService.Save.SetSkinOld (skin);
                }

                #endregion

                SelectSkin ();

                ApplicationManager.Instance.StartGame ();

            });
			// The main buy button goes straight to the in-app purchase path. Gold purchases are
			// offered only through the secondary button.
			Button buybutton = buyButton.GetComponent<Button> ();

			buybutton.onClick.AddListener(delegate(){
				BuySkinIAP();
				});



        }

        public void Init ()
        {
            Kilogger.Debug ("INIT GALLERY");
            // Init runs when the menu scenes load, before Start.
            this.saveService    = Services.GetService<SaveService>();

            // The themes panel must be initialised before CurrentTheme is read for the first
            // Populate below.
            themesPanel.Init ();

            UpdateCounters ();


            // DoShow removes this handler before adding it again, so the handler stays attached
            // only once even though it is already attached here.
            this.themesPanel.OnThemeChanged += this.OnThemeChanged;

            this.galleryWorld.OnChange  += this.OnChange;
            this.galleryWorld.OnMove    += this.OnMove;
            this.galleryWorld.OnTap     += this.EnterPreview;
            this.galleryWorld.OnHitBorder += this.OnHitBorders;

            // The world receives the whole skin catalogue, but only the current theme's list is
            // laid out.
            this.galleryWorld.Init (DataManager.Instance.Skins);
            this.galleryWorld.Populate (DataManager.Instance.Skins[this.themesPanel.CurrentTheme]);

        }

        /// <summary>
        /// Switches the theme first, so the world is populated with the list that contains the skin
        /// before that skin is preselected and focused.
        /// </summary>
        public void PreSelectSkin (Skin skin)
        {
            themesPanel.SetTheme(skin.themeId);
            galleryWorld.Populate(DataManager.Instance.Skins[themesPanel.CurrentTheme]);
            this.galleryWorld.PreSelectSkin (skin);
            galleryWorld.FocusSkin(skin);
        }

        protected override void DoShow()
        {
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times the screen is shown.
            this.themesPanel.OnThemeChanged             -= this.OnThemeChanged;
            this.themesPanel.OnThemeChanged             += this.OnThemeChanged;


            this.menuAnimator.SetBool (MENU_IN, true);

            // Drops any listener left over from preview or a purchase before BackToMenu is bound
            // further down.
            backButton.onClick.RemoveAllListeners ();



            this.galleryWorld.Show();

            UpdateCounters ();


            // Runs 0.4 s after showing and reads whichever skin is focused at that moment.
            quarefen.core.Extensions.DelayInvoke(this, () =>
            {
			HandleSecondaryBuyButton(galleryWorld.FocusedSkin, IsSkinObtainedByChallenge(galleryWorld.FocusedSkin,out _));
            }, 0.4f);


            backButton.onClick.AddListener (delegate() { BackToMenu (); });

            // One frame later, the themes panel is set to the theme of the focused skin.
            quarefen.core.Extensions.DelayInvokeFrames (this, delegate ()
            {
                themesPanel.SetTheme(galleryWorld.FocusedSkin.themeId);
            }
            , 1);

        }

        protected override void DoHide()
        {
            this.themesPanel.OnThemeChanged                     -= this.OnThemeChanged;

            menuAnimator.SetBool (MENU_IN, false);

            // Commits the new-badge clears queued by OnChange. The set is then emptied so the next
            // visit starts fresh.
            foreach (var skin in skinsToOld)
            {
                saveService.Save.SetSkinOld (skin);
            }

            skinsToOld.Clear ();

            saveService.SaveGame ((bool success) => Kilogger.Debug ("SAVING GAME ON EXIT GALLERY " + success), true);
        }


        /// <summary>
        /// Invokes whatever listener is currently bound, so the hardware back key follows the same
        /// path as the on-screen button. That is BackToMenu, ExitPreview, or nothing while a
        /// purchase has cleared the listeners.
        /// </summary>
        public void OnNativeBackButton ()
        {
            backButton.onClick.Invoke ();
        }

        /// <summary>
        /// The world decides which skin is selected, and its guid is stored as the current skin.
        /// </summary>
        private void SelectSkin ()
        {
            Skin skin = galleryWorld.Select ();
            saveService.Save.SetCurrentSkin (skin.guid);
        }

#region Buy
        [Header("Buy settings")]
        [SerializeField] private bool showPrices                = true;


        /// <summary>
        /// Shows one dialog with the store price and the gold value. The bool passed to the
        /// callback picks the path. This path starts the purchase coroutine directly, without the
        /// connectivity and initialisation checks in BuySkinIAP. Closing the dialog only restores
        /// the back button.
        /// </summary>
        private void BuyWithIAPOrGold ()
        {
            Skin skin           = GalleryWorld.FocusedSkin;
            string unityIapPrice = IAPManager.Instance.GetProductPrice (skin);


			UIManager.Instance.Popup.DisplayClosableDialog(DataManager.Instance.Translation["BUY GOLD OR IAP MESSAGE"], unityIapPrice, skin.goldValue + " G", delegate(bool iap)
            {
                if (!iap)
                {
                    BuyWithGold ();
                }
                else
                {
                    StartCoroutine (BuySkinCoroutine ());
                }
            }, delegate ()
            {
                RemapBackButton ();
            },iapButtonColor,goldButtonColor);
        }

        /// <summary>
        /// Has no affordability check of its own. HandleSecondaryBuyButton binds it only when
        /// CanSpend returned true. It then reuses IAPSkinCallback with success true, so a gold
        /// purchase ends in the same turnaround flow as an in-app one.
        /// </summary>
        private void BuyWithGold ()
        {
            // Back is disabled for the rest of the purchase. RemapBackButton puts it back when the
            // turnaround or a popup finishes.
            backButton.onClick.RemoveAllListeners ();

            Skin skin           = GalleryWorld.FocusedSkin;

            saveService.Save.RemoveGold (skin.goldValue);
            saveService.Save.AddSkin (skin, true, false);

            FindObjectOfType<GoldMainMenuManager>().UpdateGold();
            saveService.SaveGame ((bool s) => Kilogger.Debug ("SAVE GAME AFTER BUY WITH GOLD : " + s), true);

            IAPSkinCallback (true, skin.guid);
        }

        private void BuySkinIAP()
        {
            backButton.onClick.RemoveAllListeners();


            // Each failed precondition shows a popup and returns. Dismissing the popup is the only
            // thing that restores the back button.
            if (!InternetConnectivityChecker.Instance.IsConnectedToInternet)
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], delegate ()
                {
                    RemapBackButton();
                });
                return;
            }

            if(!IAPManager.Instance.IsInitialized())
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["SHOP ERROR"], DataManager.Instance.Translation["OK"], delegate ()
                {
                    RemapBackButton();
                });
                return;
            }

            StartCoroutine(BuySkinCoroutine());
        }

        IEnumerator BuySkinCoroutine()
        {
            // The loading popup stays up until IAPSkinCallback hides it, whatever the outcome.
            UIManager.Instance.Popup.DisplayLoading(DataManager.Instance.Translation.GetTranslation("IAP PROCESSING"));
            yield return new WaitForSeconds(0.2f);

            IAPManager.Instance.BuySkin (GalleryWorld.FocusedSkin, IAPSkinCallback);
        }

        private void IAPSkinCallback (bool success, string guid)
        {

            UIManager.Instance.Popup.HideLoading ();

            // A missing guid counts as a cancel, even if success is true.
            if (!success || guid == null)
            {
                UIManager.Instance.Popup.DisplayPopup(DataManager.Instance.Translation["IAP CANCELED"], DataManager.Instance.Translation["OK"], delegate ()
                {
                    RemapBackButton ();
                });
                return;
            }

            // The menu is animated out and the UI camera is turned off while the turnaround screen
            // presents the new skin.
            this.menuAnimator.SetBool (MENU_IN, false);
            UIManager.Instance.UICamera.Disable ();

            // The callback is registered before Show. When it runs, it refreshes ownership and
            // counters and then brings the menu and back button back.
            UIManager.Instance.TurnaroundScreen.PrepareIAPUI (delegate ()
            {

                UpdateSkinStatuses ();
                UpdateCounters ();
                UIManager.Instance.UICamera.Enable ();
                menuAnimator.SetBool (MENU_IN, true);

                RemapBackButton ();
            });
            UIManager.Instance.TurnaroundScreen.Show (galleryWorld.FocusedSkin, false,true);
        }

#endregion
#region Preview

        /// <summary>
        /// Repopulates with the theme of the saved current skin, so the world holds that skin's
        /// theme once the player leaves.
        /// </summary>
        private void BackToMenu ()
        {
            galleryWorld.Populate(DataManager.Instance.Skins[saveService.Save.Skin.themeId]);
            this.galleryWorld.Hide ();
            UIManager.Instance.ShowMainMenu ();
        }

        private void EnterPreview ()
        {
            isInPreview = true;

            // Unsubscribing at once keeps the same tap from being handled again. For the next 0.3
            // s neither tap nor back does anything, and then EnterPreviewDelay binds both of them
            // to ExitPreview.
            this.galleryWorld.OnTap -= this.EnterPreview;
            this.galleryWorld.EnterPreview ();

            backButton.onClick.RemoveAllListeners ();

            StartCoroutine (EnterPreviewDelay ());
        }

        IEnumerator EnterPreviewDelay ()
        {
            yield return new WaitForSeconds (0.3f);

            this.galleryWorld.OnTap     += this.ExitPreview;
            backButton.onClick.AddListener (delegate () { ExitPreview (); });
        }

        private void ExitPreview ()
        {
            isInPreview = false;

            // Mirrors EnterPreview: tap and back stay unbound for 0.3 s, then go back to
            // EnterPreview and BackToMenu.
            this.galleryWorld.OnTap -= this.ExitPreview;
            this.galleryWorld.ExitPreview ();

            backButton.onClick.RemoveAllListeners ();

            StartCoroutine (ExitPreviewDelay ());
        }

        IEnumerator ExitPreviewDelay ()
        {
            yield return new WaitForSeconds (0.3f);

            this.galleryWorld.OnTap     += this.EnterPreview;
            backButton.onClick.AddListener (delegate () { BackToMenu (); });
        }

        private void OpenGatcha ()
        {
            ApplicationManager.Instance.OpenGatcha ();
        }

        /// <summary>
        /// Rebinds back from isInPreview alone. It relies on the preview coroutines having
        /// finished, since they add their own listener.
        /// </summary>
        private void RemapBackButton ()
        {
            backButton.onClick.RemoveAllListeners ();

            if (isInPreview)
            {
                backButton.onClick.AddListener (delegate () { ExitPreview (); });
            }
            else
            {
                backButton.onClick.AddListener (delegate () { BackToMenu (); });
            }
        }
#endregion

        private void OnThemeChanged (ThemeId newTheme)
        {
            Kilogger.Debug ("GALLERY SCREEN CONTROLLER :: THEME CHANGED " + newTheme);

            // Leaving preview first restores the normal back and tap bindings before the world is
            // rebuilt.
            if (isInPreview)
            {
                ExitPreview ();
            }

            List<Skin> skins            = DataManager.Instance.Skins[newTheme];
            galleryWorld.Populate (skins);
            // Focuses the first skin of the new theme, so every theme is expected to hold at least
            // one skin.
            galleryWorld.PreSelectSkin (skins[0]);
            galleryWorld.Show ();
        }

        private void OnMove (Skin focusedSkin, float displayScale)
        {
            // Scales the name panel to about two thirds of the world's display scale. For example,
            // 1.5 becomes 0.999.
            namePanel.UpdateScale (displayScale * 0.666f);
        }

        private void OnHitBorders (bool rightLimit)
        {
        }

        private void OnChange (Skin focusedSkin)
        {

            bool obtained       = focusedSkin.IsOwned;
            bool isNew          = focusedSkin.IsNew;

            namePanel.UpdateName (focusedSkin, !obtained, isNew,false);

            // Only owned skins can be selected for play.
            selectButton.gameObject.SetActive (obtained);

            string challengeName = string.Empty;
            bool obtainedByChallenge =  false;
            // The challenge lookup runs only for unowned skins. Owned skins never show the
            // challenge button.
            if (!obtained)
            {
                obtainedByChallenge = IsSkinObtainedByChallenge (focusedSkin, out challengeName);
            }
            challengeButton.gameObject.SetActive (obtainedByChallenge);
            // Receives an empty name when the skin is not a challenge reward.
            challengeButton.SetChallenge (challengeName);

            HandleSecondaryBuyButton(focusedSkin, obtainedByChallenge);

            if (obtainedByChallenge)
            {
                buyButton.gameObject.SetActive (false);
            }
            else
            {
                // SetStatus runs only for skins that are not challenge rewards, and it gets the
                // focused skin together with the showPrices flag.
                buyButton.SetStatus (focusedSkin, showPrices);
            }

            if (isNew)
            {
                #region clear new badges
                // Only queued here. The badge is written to the save on select or on hide.
                skinsToOld.Add (focusedSkin);
                #endregion
            }
        }

        private void HandleSecondaryBuyButton(Skin focusedSkin, bool obtainedByChallenge)
        {
            // Clearing first stops click handlers from piling up as focus moves between skins.
            secondaryBuyButton.ClearEvents ();

            // An owned, non-shiny skin offers an in-app purchase at its store price. The button
            // hides when no price text comes back.
            if (focusedSkin.IsOwned && focusedSkin.IsShiny==false &&
                !obtainedByChallenge)
            {
                string priceText            = IAPManager.Instance.GetProductPrice (focusedSkin);
                if (!string.IsNullOrEmpty (priceText))
                {
                    secondaryBuyButton.Show (priceText, BuySecondaryButton.ButtonType.Classic);
                    secondaryBuyButton.OnButtonClicked += delegate ()
                    {
                        BuySkinIAP();
                    };
                }
                else
                {
                    secondaryBuyButton.Hide ();
                }

            }
            else if (!focusedSkin.IsOwned && focusedSkin.goldValue > 0 &&
                     !obtainedByChallenge)
            {
                bool canBuy         = saveService.Save.CanSpend (focusedSkin.goldValue);
                if (canBuy)
                {
                    secondaryBuyButton.Show (focusedSkin.goldValue + " G", BuySecondaryButton.ButtonType.Gold);
                    secondaryBuyButton.OnButtonClicked += delegate ()
                    {
                        BuyWithGold ();
                    };
                }
                else
                {
                    secondaryBuyButton.Show (focusedSkin.goldValue + " G", BuySecondaryButton.ButtonType.Disabled);
                }
            }
            else
            {
                secondaryBuyButton.Hide ();
            }
        }

        public FluffyPosition GetFluffyPosition ()
        {
            return galleryWorld.GetSelectedPosition ();
        }


        private void UpdateSkinStatuses ()
        {
            galleryWorld.UpdateSkinStatuses ();
            // Running OnChange again rebuilds every button for the focused skin after ownership
            // changed.
            OnChange (galleryWorld.FocusedSkin);
        }
	private void UpdateCounters ()
	{
	
		// Shows owned over total, for example 12/40.
		fluffiesCounter.text    = saveService.Save.GetSkinCount () + "/" + DataManager.Instance.Skins.skins.Count;
		rainbowCount.text   = saveService.Save.GetShinyCount ().ToString ();
		themesPanel.UpdateThemeCounts ();
	}
        /// <summary>
        /// A set, so a new skin that is focused many times is queued only once.
        /// </summary>
        private HashSet<Skin> skinsToOld    = new HashSet<Skin>();



        /// <summary>
        /// Returns the first challenge whose rewarded skin equals the given skin, along with that
        /// challenge's config name. When none matches, the name stays empty and the result is
        /// false.
        /// </summary>
        private bool IsSkinObtainedByChallenge (Skin skin, out string challengeName)
        {
            challengeName = string.Empty;

            ChallengeService challengeService = Services.GetService<ChallengeService> ();
            foreach (var challenge in challengeService.challenges)
            {
                if (challenge.RewardedSkin != null &&
                        challenge.RewardedSkin == skin)
                {
                    challengeName = challenge.Config.name;
                    return true;
                }
            }


            return false;
        }
    }
}
