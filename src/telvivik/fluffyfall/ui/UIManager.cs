using quarefen.core;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using UnityEngine;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// Owns the screens. It lives in the utility scene with the overlays that menu, game and gatcha
    /// share (popups, rewards, turnaround...), and keeps them across the later scene loads. The menu
    /// and game screens are found again each time their scenes are loaded.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        private static UIManager instance;

        public static UIManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<UIManager>();
                    if (!instance)
                        Kilogger.Warn("There is no UIManager but one script is trying to access it");
                }
                return instance;
            }
        }

        [Header("Utils")]
        [SerializeField] private PopupController popup;
        [SerializeField] private WinRewardScreenController winReward;
        [SerializeField] private RateMeUI rateMe;
        [SerializeField] private TurnaroundScreenController turnaroundScreen;
        [SerializeField] private RainbowPopupManager rainbowDayPopup;
        [SerializeField] private LuckySpinScreenController luckySpin;
        [SerializeField] private BestScoreOverlayController bestScore;
        [SerializeField] private UICameraController uiCamera;

        // Menu and game screens: they live in scenes loaded later, so they are found, not serialized.
        private MainMenuController mainMenu;
        private GalleryScreenController gallery;
        private SettingsScreenController settings;
        private GameMenuController gameUI;
        private EndMenuController endMenu;
        private readonly MenuCalendarController calendarController = new MenuCalendarController();

        /// <summary>
        /// Popups and screens turn it off while the device back key must do nothing.
        /// </summary>
        public bool canBackButton = true;

        public PopupController Popup { get { return popup; } }
        public WinRewardScreenController WinReward { get { return winReward; } }
        public RateMeUI RateMe { get { return rateMe; } }
        public TurnaroundScreenController TurnaroundScreen { get { return turnaroundScreen; } }
        public RainbowPopupManager RainbowDayPopup { get { return rainbowDayPopup; } }
        public LuckySpinScreenController LuckySpin { get { return luckySpin; } }
        public BestScoreOverlayController BestScore { get { return bestScore; } }
        public UICameraController UICamera { get { return uiCamera; } }
        public MainMenuController MainMenu { get { return mainMenu; } }
        public MenuCalendarController CalendarController { get { return calendarController; } }
        public GameMenuController GameUI { get { return gameUI; } }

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
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// The device back key goes to the screen on top: the gallery's own back, or from the
        /// settings back to the main menu. The game screens handle it themselves.
        /// </summary>
        private void Update()
        {
            if (canBackButton && Input.GetKeyUp(KeyCode.Escape))
            {
                if (gallery && !gallery.Hidden)
                {
                    gallery.OnNativeBackButton();
                }
                else if (settings && !settings.Hidden)
                {
                    ShowMainMenu();
                }
            }
        }

        #region Initialization

        /// <summary>
        /// Overlays the scene did not set are looked up, then kept across the loads that follow.
        /// </summary>
        public void InitializeUtilsUIS()
        {
            if (!popup) popup = FindObjectOfType<PopupController>();
            if (!winReward) winReward = FindObjectOfType<WinRewardScreenController>();
            if (!rateMe) rateMe = FindObjectOfType<RateMeUI>();
            if (!turnaroundScreen) turnaroundScreen = FindObjectOfType<TurnaroundScreenController>();
            if (!rainbowDayPopup) rainbowDayPopup = FindObjectOfType<RainbowPopupManager>();
            if (!luckySpin) luckySpin = FindObjectOfType<LuckySpinScreenController>();
            if (!bestScore) bestScore = FindObjectOfType<BestScoreOverlayController>();
            if (!uiCamera) uiCamera = FindObjectOfType<UICameraController>();

            foreach (Component util in new Component[] { popup, winReward, rateMe, turnaroundScreen, rainbowDayPopup, luckySpin, bestScore, uiCamera })
            {
                if (util)
                    DontDestroyOnLoad(util.transform.root.gameObject);
            }
        }

        /// <summary>
        /// Runs once the menu scenes are loaded, before their Start: the menu world shows the
        /// equipped fluffy and the gallery is filled.
        /// </summary>
        public void InitializeMenuUI()
        {
            mainMenu = FindObjectOfType<MainMenuController>();
            gallery = FindObjectOfType<GalleryScreenController>();
            settings = FindObjectOfType<SettingsScreenController>();

            SaveService saveService = Services.GetService<SaveService>();
            mainMenu.Init(saveService.Save.Skin);
            gallery.Init();
        }

        public void InitializeGameUI()
        {
            gameUI = FindObjectOfType<GameMenuController>();
            endMenu = FindObjectOfType<EndMenuController>();
        }

        #endregion

        #region Screens

        public void ShowMainMenu()
        {
            HideAllBut(mainMenu);
            mainMenu.Show();
        }

        /// <summary>
        /// Opens the gallery on the equipped skin.
        /// </summary>
        public void OpenGalleryFromMenu()
        {
            OpenGallery(Services.GetService<SaveService>().Save.Skin);
        }

        /// <summary>
        /// Opens the gallery on the given skin, its theme selected; a reveal the gatcha left open
        /// is closed.
        /// </summary>
        public void OpenGallery(Skin skin)
        {
            HideAllBut(gallery);
            turnaroundScreen.Hide();
            gallery.PreSelectSkin(skin);
            gallery.Show();
        }

        public void ShowSettingsUI()
        {
            HideAllBut(settings);
            settings.Show();
        }

        /// <summary>
        /// The gatcha scene drives its own screen; the menu and game screens are put away.
        /// </summary>
        public void ShowGatchaUI()
        {
            HideAllBut();
        }

        /// <summary>
        /// A reveal the gatcha left open (its play button) is closed.
        /// </summary>
        public void ShowGameUI()
        {
            HideAllBut(gameUI);
            turnaroundScreen.Hide();
            gameUI.Show();
        }

        /// <summary>
        /// The end screen comes over the in-game score, which stays on and shows the end score.
        /// </summary>
        public void ShowEndGameUI()
        {
            HideAllBut(gameUI, endMenu);
            gameUI.ShowEndScore();
            endMenu.Show();
        }

        /// <summary>
        /// Hides every screen still loaded except the ones kept, which are left as they are.
        /// </summary>
        private void HideAllBut(params HideableUI[] kept)
        {
            foreach (HideableUI screen in new HideableUI[] { mainMenu, gallery, settings, gameUI, endMenu })
            {
                if (screen && System.Array.IndexOf(kept, screen) < 0)
                    screen.Hide();
            }
        }

        #endregion
    }
}
