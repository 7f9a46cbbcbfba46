/*
 * Drives the main menu screen: it wires its buttons to the game, gallery, settings, gacha and
 * calendar actions, shows or hides the no-ads and more-games buttons from live state, and plays
 * the menu's in/out animations. HandleNoAdsButton rebuilds the no-ads button from the save, the
 * remote ads config, connectivity and IAP state each time Start, a config update or IAP
 * initialization calls it. The more-games button follows the ads manager's status through one
 * subscribed handler, and OnDestroy removes the subscriptions Start made. Showing the menu also
 * refreshes the new-fluffy badge and may open a bundle popup.
 */
using UnityEngine;
using UnityEngine.UI;

using quarefen.core;
using quarefen.talvetia.commons;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.world;

using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.bundles;
using telvivik.fluffyfall.data;
using quarefen.tools.networking;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.remote;
using quarefen.core.remote;
using telvivik.fluffyfall.ads;
using static telvivik.fluffyfall.ads.AdsAgency;

namespace telvivik.fluffyfall.ui
{
    public class MainMenuController : HideableUI
    {
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button galleryButton;
        [SerializeField]
        private Button settingsButton;
        [SerializeField]
        private GatchaButton gatchaButton;
        [SerializeField]
        private RewardCalendarButton calendarButton;
        [SerializeField]
        private GameObject newFluffyInGatcha;

        [SerializeField]
        private Animator mainMenuAnimator;
        [SerializeField]
        private Animator firstScreenAnimator;


        [SerializeField]
        private Button ClassicMoreGamesButton; // Can be more or less moregames
        [SerializeField]
        private GameObject ClassicMoreGamesTicker;
        [SerializeField]
        private Button IphoneXMoreGamesButton; // Can be more or less moregames
        [SerializeField]
        private GameObject IphoneXMoreGamesTicker;

        [Header("No ads")]
        [SerializeField]
        private Button noAdsButton;
        [SerializeField]
        private AdsPopup noAdsPopupTemplate;

        /// <summary>
        /// The animator parameter is hashed once and shared by both animators in DoShow and DoHide.
        /// </summary>
        private static int MENU_IN = Animator.StringToHash("isIN");

        [SerializeField]
        private MainMenuWorld world;
        public MainMenuWorld World { get { return world; } }

        /// <summary>
        /// Always reports false, so Start takes the classic branch and the iPhone X button and
        /// ticker stay hidden.
        /// </summary>
        void IsIphoneX(out bool isIphoneX)
        {
            isIphoneX = false;
        }

        public void Init(Skin skin)
        {
            World.Init(skin);
        }

        private void Start()
        {
            // Each listener is added only when its reference is assigned; a button left empty in
            // the scene is skipped rather than throwing.
            if (playButton)
                playButton.onClick.AddListener(() => LaunchGame());
            if (settingsButton)
                settingsButton.onClick.AddListener(() => ShowSettings());
            if (galleryButton)
                galleryButton.onClick.AddListener(() => GalleryAction());
            if (gatchaButton)
                gatchaButton.Button.onClick.AddListener(() => GatchaAction());
            if (calendarButton)
                calendarButton.Button.onClick.AddListener(() => CalendarAction());
            // Runs once now for the current state, then again on each remote config update and
            // when IAP finishes initializing, since either event can change whether the button
            // should show.
            HandleNoAdsButton();

            var adsRemoteConfig = RemoteModels.GetRemoteModel<AdsRemoteConfig>();
            adsRemoteConfig.OnUpdated += HandleNoAdsButton;

            IAPManager.Instance.OnIAPManagerInitialized += HandleNoAdsButton;


            // Both buttons start hidden and get the same click action. Only the status handler
            // subscribed below decides which one may reappear, and calling the matching Update
            // right away applies the status current at Start instead of waiting for the next
            // change.
            if (ClassicMoreGamesButton && IphoneXMoreGamesButton)
            {
                IphoneXMoreGamesButton.gameObject.SetActive(false);
                ClassicMoreGamesButton.gameObject.SetActive(false);
                ClassicMoreGamesButton.onClick.AddListener(() => AdsManager.Instance.TriggerMoreGamesScreen());
                IphoneXMoreGamesButton.onClick.AddListener(() => AdsManager.Instance.TriggerMoreGamesScreen());

                IsIphoneX(out bool isIphoneX);
                if (isIphoneX)
                {
                    AdsManager.Instance.OnMoreGameStatusChanged += HandleMoreGamesStatusChangedIphoneX;
                    UpdateMoreGamesButtonStatusIphoneX();
                }
                else
                {
                    AdsManager.Instance.OnMoreGameStatusChanged += HandleMoreGamesStatusChangedClassic;
                    UpdateMoreGamesButtonStatusClassic();
                }

            }

        }

        /// <summary>
        /// Removes both more-games handlers because only one was added. Removing one that was never
        /// added does nothing. The no-ads handler leaves the remote config and the IAP manager too.
        /// </summary>
        private void OnDestroy()
        {
            if (AdsManager.Instance)
            {
                AdsManager.Instance.OnMoreGameStatusChanged -= HandleMoreGamesStatusChangedClassic;
                AdsManager.Instance.OnMoreGameStatusChanged -= HandleMoreGamesStatusChangedIphoneX;
            }
            RemoteModels.GetRemoteModel<AdsRemoteConfig>().OnUpdated -= HandleNoAdsButton;
            if (IAPManager.Instance)
            {
                IAPManager.Instance.OnIAPManagerInitialized -= HandleNoAdsButton;
            }
        }

        private void LaunchGame()
        {
            ApplicationManager.Instance.StartGame();
        }

        private void GalleryAction()
        {
            UIManager.Instance.OpenGalleryFromMenu();
        }

        private void ShowSettings()
        {
            UIManager.Instance.ShowSettingsUI();
        }

        private void GatchaAction()
        {
            ApplicationManager.Instance.OpenGatcha();
        }

        private void CalendarAction()
        {
            // Hides the main menu through UIManager before showing the calendar, so the two
            // screens don't stay up together.
            UIManager.Instance.MainMenu.Hide();
            UIManager.Instance.CalendarController.Show();
        }

        /// <summary>
        /// Disable and Enable only switch the canvas, without DoHide or DoShow, so animator flags
        /// and button states stay as they were.
        /// </summary>
        public void Disable()
        {
            canvas.enabled = false;
        }

        public void Enable()
        {
            canvas.enabled = true;
        }

        protected override void DoShow()
        {
            // Everything in DoShow, including the badge and the bundle popup, is skipped when
            // mainMenuAnimator isn't assigned.
            if (mainMenuAnimator)
            {
                Kilogger.Debug("DISPLAY MAIN MENU");
                // Resets the gacha button to interactable on every show.
                gatchaButton.Button.interactable = true;
                gatchaButton.Show();
                calendarButton.Show();
                mainMenuAnimator.SetBool(MENU_IN, true);

                firstScreenAnimator.SetBool(MENU_IN, true);
                var save = Services.GetService<SaveService>();
                // The badge shows only while the save reports new fluffies.
                newFluffyInGatcha.gameObject.SetActive(save.Save.HasNewFluffies);

                ShowBundlePopup();
            }
        }

        protected override void DoHide()
        {
            if (mainMenuAnimator)
            {
                mainMenuAnimator.SetBool(MENU_IN, false);
                firstScreenAnimator.SetBool(MENU_IN, false);
            }
        }


        private void UpdateMoreGamesButtonStatusClassic()
        {
            AdsAgency.MoreGamesStatus status = AdsManager.Instance.GetMoreGamesStatus();
            HandleMoreGamesStatusChangedClassic(status);
        }

        /// <summary>
        /// Maps each status to button and ticker visibility: not available hides both, available
        /// shows the button alone, and available with new games shows both. A status outside these
        /// three leaves both unchanged.
        /// </summary>
        private void HandleMoreGamesStatusChangedClassic(AdsAgency.MoreGamesStatus status)
        {
            switch (status)
            {
                case AdsAgency.MoreGamesStatus.NOT_AVAILABLE:
                    ClassicMoreGamesButton.gameObject.SetActive(false);
                    ClassicMoreGamesTicker.SetActive(false);
                    break;
                case AdsAgency.MoreGamesStatus.AVAILABLE:
                    ClassicMoreGamesButton.gameObject.SetActive(true);
                    ClassicMoreGamesTicker.SetActive(false);
                    break;
                case AdsAgency.MoreGamesStatus.AVAILABLE_WITH_NEW_GAMES:
                    ClassicMoreGamesButton.gameObject.SetActive(true);
                    ClassicMoreGamesTicker.SetActive(true);
                    break;
            }
        }

        private void UpdateMoreGamesButtonStatusIphoneX()
        {
            AdsAgency.MoreGamesStatus status = AdsManager.Instance.GetMoreGamesStatus();
            HandleMoreGamesStatusChangedIphoneX(status);
        }

        /// <summary>
        /// Applies the same mapping as the classic handler to the iPhone X button and ticker.
        /// </summary>
        private void HandleMoreGamesStatusChangedIphoneX(AdsAgency.MoreGamesStatus status)
        {
            switch (status)
            {
                case AdsAgency.MoreGamesStatus.NOT_AVAILABLE:
                    IphoneXMoreGamesButton.gameObject.SetActive(false);
                    IphoneXMoreGamesTicker.SetActive(false);
                    break;
                case AdsAgency.MoreGamesStatus.AVAILABLE:
                    IphoneXMoreGamesButton.gameObject.SetActive(true);
                    IphoneXMoreGamesTicker.SetActive(false);
                    break;
                case AdsAgency.MoreGamesStatus.AVAILABLE_WITH_NEW_GAMES:
                    IphoneXMoreGamesButton.gameObject.SetActive(true);
                    IphoneXMoreGamesTicker.SetActive(true);
                    break;
            }
        }

        private void HandleNoAdsButton()
        {
            var save = Services.GetService<SaveService>();
            // When the save has the no-ads ability the button stays hidden, whatever the remote
            // config says.
            if (save.Save.HasNoAdsAbility())
            {
                noAdsButton.gameObject.SetActive(false);
            }
            else
            {
                var adsRemoteConfig = RemoteModels.GetRemoteModel<AdsRemoteConfig>();
                
                // Otherwise the button appears only when at least one remote limit (games or time)
                // is active, the device is online and IAP is initialized. If any of these fails,
                // the button is hidden.
                if ((adsRemoteConfig.IsGameLimitActive || adsRemoteConfig.IsTimeLimitActive) && 
                        InternetConnectivityChecker.Instance.IsConnectedToInternet &&
                        IAPManager.Instance.IsInitialized())
                {
                        noAdsButton.gameObject.SetActive(true);
                        // This method runs repeatedly, so old listeners are cleared first. Without
                        // this, each call would add another listener and a single tap would open
                        // several popups.
                        noAdsButton.onClick.RemoveAllListeners();
                        noAdsButton.onClick.AddListener(() =>
                        {
                            // Each tap creates a fresh popup under this menu's transform. Only a
                            // completed purchase removes the button; a cancelled one leaves it
                            // clickable.
                            AdsPopup popup = Instantiate(noAdsPopupTemplate, transform);
                            popup.SetupAndShow((purchased) =>
                            {
                                if (purchased)
                                {
                                    noAdsButton.onClick.RemoveAllListeners();
                                    noAdsButton.gameObject.SetActive(false);
                                }
                            });
                        });
                }
                else
                {
                    noAdsButton.gameObject.SetActive(false);
                }
            }
        }

        private void ShowBundlePopup()
        {
            BundlesService bundles = Services.GetService<BundlesService>();

            Bundle bundle = bundles.GetBundleToDisplay();
            // Uses the Unity object test, so a null bundle and a destroyed bundle both mean there
            // is nothing to show.
            if (!bundle)
            {
                Kilogger.Debug("MAIN MENU :: NO BUNDLE TO SHOW");
                return;
            }

            BundlePopup.Instance.SetModel(bundle);
            BundlePopup.Instance.Show();
        }
    }
}
