/*
 * Drives the app through its top-level phases as a state machine over ApplicationState. Start
 * makes the object persistent, opens a new analytics session event and enters Startup, which shows
 * the loading screen and moves on to Splash. Splash loads the utility scenes and runs the splash
 * process, whose callback picks FTUE or Loading from the save. Both of those wait for the
 * splashTimeOver flag before removing the loading screen. Most public entry points start a screen
 * transition, load scenes inside its callback, and end the transition once those scenes are ready.
 */
using UnityEngine;
using quarefen.core;
using System.Collections;
using System;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.tests;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.shader;
using telvivik.fluffyfall.gatcha;
using telvivik.fluffyfall.notifications;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.calendar;
using telvivik.fluffyfall.splash;
using telvivik.fluffyfall.game;
using quarefen.services.analytics;

namespace quarefen.talvetia.commons {

	public class ApplicationManager : StateMachine<ApplicationState> {
		/// <summary>
		/// Contains the utility scenes loaded during the splash
		/// </summary>
		[Header("Utils")]
		[SerializeField]
		SceneList utilsScenes;
		[Header("Splash")]
		[Space]
		[SerializeField]
		float splashTime;
		[SerializeField]
		SplashProcessNoCloud splashProcessNoCloud;
		[SerializeField]
		LoadingScreenController loadingScreen;

		/// <summary>
		/// Set once by SplashCoroutine and never cleared, so later waits on it pass at once.
		/// </summary>
		bool splashTimeOver;
		// Contains the instance of the applicationManager
		private static ApplicationManager instance;
		
		
		[Header("Gatcha")]
		[Space]
		[SerializeField]
		SceneList GatchaScenes;
		
		
		[Header("UI")]
		[Space]
		[SerializeField]
		SceneList UIScenes;


		[Header("Game")]
		[Space]
		[SerializeField]
		SceneList gameScenes;
		
		
		[Header("FTUE")] 
		[Space]
		[SerializeField] 
		SceneList introScenes;
	    
		/// <summary>
		/// Holds the skin for OpenMainMenuToGallery, because the transition callback takes no
		/// arguments.
		/// </summary>
		Skin skinToFocus;
		
		/// <summary>
		/// Getter of the application manager instance it check if there is one
		/// </summary>
		/// <value>The instance.</value>
		public static ApplicationManager Instance {
			get {
				// Falls back to a scene search when Awake has not registered an instance yet; it
				// can still return null after logging a warning.
				if (!instance) {
					instance = FindObjectOfType<ApplicationManager>();
					if (!instance) {
                        Kilogger.Warn("There is no ApplicationManager but one script is trying to access it");
					}
				}
				
				return instance;
			}
		}
		
		void Awake()
        {
			// Keeps the first registered manager and destroys the GameObject of any later
			// duplicate.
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


		public void Start()
		{
			// Done in Start rather than Awake, so a duplicate destroyed in Awake is never made
			// persistent.
			DontDestroyOnLoad(gameObject);
			var analyticsService = Services.GetService<AnalyticsService>();
			analyticsService.SetSessionEvent(new SessionEvent());	
			SetState(ApplicationState.Startup);
		}
		#region Startup
		/// <summary>
		/// Initializes the screens, shows the loading screen and moves on to the splash
		/// </summary>
		private void Startup_EnterState()
		{
			ScreenManager.Instance.Init();
			loadingScreen.DisplayLoadingScreen();
			SetState(ApplicationState.Splash);
		}

		private void Startup_Update()
		{

		}

		private void Startup_ExitState()
		{

		}
		#endregion
		#region Splash


		private void Splash_EnterState()
		{
			Kilogger.Debug("APPLICATION MANAGER :: SPLASH_ENTERSTATE");
			StartCoroutine(SplashCoroutine());
		}

		IEnumerator SplashCoroutine()
		{
			// The splash timer below starts right after the load is requested, not after it
			// finishes, so loading and the minimum splash time overlap; with splashTime 3 the flag
			// is set about 3.3 seconds after entering Splash.
			yield return new WaitForSeconds(0.3f);
			SceneList.Load(utilsScenes, true, () =>
			{
				UIManager.Instance.InitializeUtilsUIS();
				splashProcessNoCloud.StartProcess(OnSplashProcessOver);
			});
			
			yield return new WaitForSeconds(splashTime);

			splashTimeOver = true;
		}

		private void OnSplashProcessOver()
		{
			var saveService = Services.GetService<SaveService>();

			// A set FTUE flag sends a player into the first-time flow instead of the main menu.
			if (saveService.Global.content.FTUE)
			{
				SetState(ApplicationState.FTUE);
			}
			else
			{
				SetState(ApplicationState.Loading);
			}
		}


		IEnumerator waitForSplashEnd(Action callback)
		{
			// If the splash time is already over, no frame is yielded and the callback runs during
			// the StartCoroutine call itself.
			while (!splashTimeOver)
			{
				yield return new WaitForEndOfFrame();
			}
			
			callback();
		}
		#endregion
		
		#region LOADING
		private void Loading_EnterState()
		{
			// The UI scenes load first, then the splash minimum is awaited, so the loading screen
			// stays up until both are done.
			LoadMain(() =>
			{
				StartCoroutine(waitForSplashEnd(() =>
				{
					loadingScreen.Destroy();
					SetState(ApplicationState.Main);
					
					AudioManager.Instance.Init();
					// The calendar, when shown, takes the callback, so the main menu and rainbow
					// popup appear only after it finishes.
					GetCalendarReward(() =>
					{
						UIManager.Instance.ShowMainMenu();
						UIManager.Instance.RainbowDayPopup.DisplayRainbowPopup();
					});
					
				}));
			});
		}

		/// <summary>
		/// Shared by the first load and both returns to the main menu; the callback runs only after
		/// the UI scenes have loaded and the menu UI is initialised.
		/// </summary>
		private void LoadMain(Action callback)
		{
			SceneList.Load(UIScenes, true, () =>
			{
				UIManager.Instance.InitializeMenuUI();
				NotificationsManager.Instance.UnsubscribeNotifications();
			
				callback?.Invoke();
			});
		}

		private void Loading_ExitState()
		{

		}
		#endregion
		#region FTUE
		public void LoadFTUE()
        {
			SetState(ApplicationState.FTUE);
		}

		private void FTUE_EnterState()
        {
			StartCoroutine(waitForSplashEnd(() =>
			{
				loadingScreen.Destroy();
				AudioManager.Instance.Init();

				var saveService = Services.GetService<SaveService>();
				
				// Step 0 plays the intro scenes behind a transition; any later step skips straight
				// to the game.
				if (saveService.Global.content.FTUEStep == 0)
				{
					TransitionPanelManager.Instance.TransitionStart(FTUE_Intro_OnTransistionStart);
				}
				else
				{
					StartGame();
				}
            }));
		}

		void FTUE_Intro_OnTransistionStart()
		{
			// Warms game shaders while the transition covers the screen, since the game follows
			// the intro.
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.game);
			SceneList.Load(introScenes, false, () =>
			{
				TransitionPanelManager.Instance.TransitionEnd();
			});
		}

		public void OnIntroEnd()
        {
			StartGame();
        }
		#endregion
		#region GATCHA
		/// <summary>
		/// The three gacha openers differ only in the flags given to GatchaMenuManager.Init: free
		/// (true, true, false), normal (false, true, false) and FTUE (false, false, true).
		/// </summary>
		public void OpenFreeGatcha()
        {
			TransitionPanelManager.Instance.TransitionStart(OpenFreeGatchaTransitionCallback);
		}

		void OpenFreeGatchaTransitionCallback()
		{
			// The state is set before loading, so Gatcha_EnterState switches the audio state while
			// the transition still covers the screen.
			SetState(ApplicationState.Gatcha);
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.gatcha);
			SceneList.Load(GatchaScenes, true, () =>
			{
				UIManager.Instance.ShowGatchaUI();
				// The menu manager is found only after the gacha scenes have loaded, since it
				// lives in them.
				FindObjectOfType<GatchaMenuManager>().Init(true, true, false, null);
				TransitionPanelManager.Instance.TransitionEnd();
			});
		}

		public void OpenGatcha()
		{
			TransitionPanelManager.Instance.TransitionStart(OpenGatchaTransitionCallback);
		}

		void OpenGatchaTransitionCallback()
		{
			SetState(ApplicationState.Gatcha);
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.gatcha);
			SceneList.Load(GatchaScenes, true, () =>
			{
				UIManager.Instance.ShowGatchaUI();
				FindObjectOfType<GatchaMenuManager>().Init(false, true, false, null);
				TransitionPanelManager.Instance.TransitionEnd();
			});
		}
        
		public void OpenFTUEGatcha()
		{
			TransitionPanelManager.Instance.TransitionStart(OpenFTUEGatchaTransitionCallback);
		}

		void OpenFTUEGatchaTransitionCallback()
		{
			SetState(ApplicationState.Gatcha);
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.gatcha);
			SceneList.Load(GatchaScenes, true, () =>
			{
				UIManager.Instance.ShowGatchaUI();
				FindObjectOfType<GatchaMenuManager>().Init(false, false, true, null);
				TransitionPanelManager.Instance.TransitionEnd();
			});
		}

		private void Gatcha_EnterState()
		{
			AudioManager.Instance.CurrentState = AudioManager.GameStates.Main;//MAIN MENU STATE
		}

		private void Gatcha_ExitState()
		{
			
		}
		#endregion
		#region MAINMENU


		private void Main_EnterState()
		{
			AudioManager.Instance.CurrentState = AudioManager.GameStates.Main;//MAIN MENU STATE
		}

		private void Main_ExitState()
		{
			
		}

		public void LoadMainMenu()
		{
			// Menu shaders are warmed before the transition starts, unlike the other loaders,
			// which warm theirs inside the callback.
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.menu);
			
			TransitionPanelManager.Instance.TransitionStart(LoadMainMenuTransitionCallback);
		}

		void LoadMainMenuTransitionCallback()
		{
			// The UI camera is re-enabled before the menu scenes load, covering a return from the
			// game or gacha.
			UIManager.Instance.UICamera.Enable();
			LoadMain(() =>
			{
				SetState(ApplicationState.Main);
				TransitionPanelManager.Instance.TransitionEnd();
				GetCalendarReward(() =>
				{
					UIManager.Instance.ShowMainMenu();
					UIManager.Instance.RainbowDayPopup.DisplayRainbowPopup();
				});
			});
		}

		void GetCalendarReward(Action callback)
		{
			var rewardCalendarService = Services.GetService<RewardCalendarService>();
			// With a pending reward the calendar receives the callback; otherwise the callback
			// runs at once.
			if (rewardCalendarService.HasARewardToClaim)
			{
				rewardCalendarService.ShowCalendar(callback);
			}
			else
			{
				callback?.Invoke();
			}
		}

		public void OpenMainMenuToGallery(Skin focusOnSkin)
		{
			TransitionPanelManager.Instance.TransitionStart(OpenMainMenuToGalleryTransitionCallback);
		    skinToFocus = focusOnSkin;
		}

		void OpenMainMenuToGalleryTransitionCallback()
		{
			UIManager.Instance.UICamera.Enable();
			LoadMain(() =>
			{
				SetState(ApplicationState.Main);
				UIManager.Instance.OpenGallery(skinToFocus);
				TransitionPanelManager.Instance.TransitionEnd();
			});
		}

		#endregion
		#region InGame
		// Called by an action SetState(ApplicationState.Game)
		public void Game_EnterState()
		{
			TransitionPanelManager.Instance.TransitionStart(Game_EnterStateTransitionCallback);
		}

		void Game_EnterStateTransitionCallback()
        {
			// Runs behind the transition: shaders are warmed and scenes loaded, then the game UI
			// and GameManager are set up before the transition ends and play starts.
			Services.GetService<ShadersService>().WarmupCollection(ShaderCollection.game);
			
			SceneList.Load(gameScenes, true, () =>
			{
				UIManager.Instance.InitializeGameUI();
				GameManager.Instance.Init();
				TransitionPanelManager.Instance.TransitionEnd();
				GameManager.Instance.StartGame(false);
			});
		}

		public void Game_ExitState()
        {
		}
		#endregion



		#region shortcut Function
		/// <summary>
		/// Entering the Game state starts its transition through Game_EnterState.
		/// </summary>
		public void StartGame()
		{
			SetState(ApplicationState.Game);
		}

		public void QuitGame()
		{
			// Quitting a game returns to the main menu through the same transition path as
			// LoadMainMenu.
			LoadMainMenu();
		}
		#endregion
	}
}
