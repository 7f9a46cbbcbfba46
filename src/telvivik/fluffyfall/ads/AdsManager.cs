/*
 * Singleton scene component that coordinates ads. Start builds the agency list, wires each
 * agency's events into this manager and routes app pause, resume and quit to the agencies.
 * Initialize must come after Start, since the list and chronometer only exist from then on.
 * Availability checks and ad display go through Java calls on the Android activity, and outcomes
 * come back as strings to RewardedAdDone and InterstitialAdDone, which run the stored callbacks.
 * End-game interstitials are paced by a game counter and a chronometer against remote thresholds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using telvivik.fluffyfall.data;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.game;

using quarefen.core;
using quarefen.core.remote;
using quarefen.tools;

using UnityEngine.Serialization;

/// <summary>
/// Pacing thresholds used by DisplayEndGameInterstital: a game count and a time compared directly
/// with the chronometer's Time. Each limit is enforced only while its flag is true.
/// </summary>
public class AdsRemoteConfig : RemoteModel
{
	public bool IsGameLimitActive = true;
	public int GamesWithoutInterstital = 10;
	public bool IsTimeLimitActive = true;
	public int TimeWithoutInterstitial = 60;
}

namespace telvivik.fluffyfall.ads
{
	public class AdsManager : MonoBehaviour
	{
		[SerializeField]
		private List<float> timeOuts;

		private List<AdsAgency> priorities;
		private Chronometer interstitialChronometer;
		/// <summary>
		/// Counts end-game calls since the last shown ad. It is reset by AdDisplayed and by a
		/// successful end-game interstitial.
		/// </summary>
		private int gamesWithoutInterstitials;

		private AdsAgency.MoreGamesStatus currentStatus;

		private static AdsManager instance;

		private System.Action<bool> rewardAdCallback;
		private System.Action<bool> interstitialAdCallback;

		public AndroidJavaObject currentActivity;

		public event System.Action OnAdDisplayed;
		public event System.Action OnAdClosed;
		public event System.Action<AdsAgency.MoreGamesStatus> OnMoreGameStatusChanged;

		/// <summary>
		/// Falls back to searching the scene when no instance is set. It can still return null
		/// after logging a warning.
		/// </summary>
		public static AdsManager Instance { 
			get {
				
				if (!instance) {
					
					instance = FindObjectOfType(typeof(AdsManager)) as AdsManager;
					
					if (!instance)
						Kilogger.Warn ("There is no AdsManager but one script is trying to access it");
				}
				
				return instance;
			}
			
		}

		/// <summary>
		/// The first instance to wake is kept; any later copy destroys its whole GameObject.
		/// </summary>
		void Awake(){
			if ( instance != null)
			{
				if (instance != this)
				{
					Destroy(this.gameObject);
				}
			}
			else
			{
				instance = this;
			}
		}

		public AdsAvailability AdsAvailability{ get; set; }


		void Start()
		{
			this.AdsAvailability = new AdsAvailability ();
			// IsAdAvailable, ShowRewardedAd and ShowInterstitial all call Java methods on this
			// activity object.
			this.currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

			priorities = new List<AdsAgency>();

			IxtarexAds ixtarexAds = new IxtarexAds(this,false);
			ixtarexAds.OnAdClosed += AdClosed;
			ixtarexAds.OnAdDisplayed += AdDisplayed;
			ixtarexAds.OnAdWillNotDisplay += AdWillNotDisplay;
			ixtarexAds.OnMoreGamesStatusChanged += MoreGamesStatusChanged;
			priorities.Add(ixtarexAds);

			ApplicationCloseHandler.Instance.OnPause += (bool pause) => { if(pause) Pause(); else Resume(); };
			ApplicationCloseHandler.Instance.OnQuit += () => { Quit(); };

			interstitialChronometer = new Chronometer();
			// The chronometer is created here but only started in Initialize.
			gamesWithoutInterstitials = 0;
		}

		/// <summary>
		/// Passes the same initCallback to every agency, then starts timing for interstitial
		/// pacing.
		/// </summary>
		public void Initialize(System.Action<bool> initCallback)
		{
			foreach(AdsAgency agnc in priorities)
			{
				agnc.Init(initCallback);
			}

			interstitialChronometer.Start();
		}

		public bool IsAdAvailable(AdsVideoEnum videoLocation)
		{
			// Tallies each outcome in AdsAvailability before returning it.
			if(this.currentActivity.Call<bool>("isAdAvailable",videoLocation.ToString())){
				AdsAvailability.availabilityOk++;
				return true;
			}else{
				AdsAvailability.availabilityKo++;
				return false;
			}

		}

		public void ShowRewardedAd(Action<bool> onCompleted,AdsVideoEnum videoType)
		{
			Kilogger.Debug("ADS MANAGER :: SHOW REWARDED AD");

			// The loading popup stays up until AdDisplayed or AdWillNotDisplay hides it.
			UIManager.Instance.Popup.DisplayLoading(DataManager.Instance.Translation.GetTranslation("AD DISPLAY SOON"));

			// Only one rewarded callback is held; a second request made before the result arrives
			// replaces the first.
			this.rewardAdCallback = onCompleted;
			this.currentActivity.Call("showRewardedAd",videoType.ToString());

		}

		public void Pause()
		{
			foreach(AdsAgency agnc in priorities)
				agnc.Pause();
		}

		public void Resume()
		{
			foreach(AdsAgency agnc in priorities)
				agnc.Resume();
		}

		public void Quit()
		{
			foreach(AdsAgency agnc in priorities)
				agnc.Quit();
		}

		public void IAPdone(string id, float price, bool isARestore, string isoCurency)
		{
			foreach (AdsAgency agnc in priorities) 
			{
				agnc.IAPdone(id,price,isARestore, isoCurency);
			}
		}


		/// <summary>
		/// Any displayed ad counts for pacing: it resets both the game counter and the chronometer,
		/// then saves.
		/// </summary>
		void AdDisplayed()
		{
			UIManager.Instance.Popup.HideLoading();
			SaveService save = Services.GetService<SaveService>();
			gamesWithoutInterstitials = 0;
			this.interstitialChronometer.Reset();

			save.SaveGame((success)=>{}, false);
			if(OnAdDisplayed != null)
				OnAdDisplayed();
		}

		void AdClosed()
		{
			if(OnAdClosed != null)
				OnAdClosed();

			// After an ad closes, the screen is forced back to portrait and only portrait
			// autorotation is allowed.
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.orientation = ScreenOrientation.Portrait;
		}

		void AdWillNotDisplay()
		{
			UIManager.Instance.Popup.HideLoading();
		}

		void Update()
		{

			foreach(AdsAgency agnc in priorities)
				agnc.Update();
		}

		/// <summary>
		/// Caches the status for GetMoreGamesStatus before notifying subscribers.
		/// </summary>
		public void MoreGamesStatusChanged(AdsAgency.MoreGamesStatus status)
		{
			this.currentStatus = status;
			if(OnMoreGameStatusChanged != null)
				OnMoreGameStatusChanged(currentStatus);
		}

		public void TriggerMoreGamesScreen()
		{
			foreach(AdsAgency agnc in priorities)
				agnc.ShowMoreGames();
		}

		public AdsAgency.MoreGamesStatus GetMoreGamesStatus()
		{
			return this.currentStatus;
		}


		public void ShowInterstitial(Action<bool> onCompleted, AdsVideoEnum videoType)
		{
			Kilogger.Debug("ADS MANAGER :: SHOW INTERSTITIAL AD");

			UIManager.Instance.Popup.DisplayLoading(DataManager.Instance.Translation.GetTranslation("AD DISPLAY SOON"));

			this.interstitialAdCallback = onCompleted;
			this.currentActivity.Call("showInterstitialAd",videoType.ToString());

		}

		/// <summary>
		/// Stays true only until the first successful end-game interstitial.
		/// </summary>
		private bool shouldShowStopAdsPopup = true;
		/// <summary>
		/// The callback gets false when the FTUE step isn't GatchaDone (the counter is not
		/// incremented), when neither limit is hit, or when the player has the no-ads ability.
		/// Example: with a 10-game limit active and the counter at 9, this call raises it to 10,
		/// and 10 &gt;= 10 requests the ad.
		/// </summary>
		public void DisplayEndGameInterstital(Action<bool> callback)
		{
			SaveService ss = Services.GetService<SaveService>();
			if(ss.Global.content.FTUEStep != GlobalData.FTUEStep.GatchaDone)
			{
				if(callback != null)
					callback(false);
				return;
			}
			this.gamesWithoutInterstitials ++;

			AdsRemoteConfig config = RemoteModels.GetRemoteModel<AdsRemoteConfig>();

			Kilogger.Info("AdsManager :: Current count games without ad = " + this.gamesWithoutInterstitials + " config says max is : " +config.GamesWithoutInterstital);
			Kilogger.Info("AdsManager :: Current session time without ad = " + this.interstitialChronometer.Time + " config says max is : " + config.TimeWithoutInterstitial);

			if ((this.gamesWithoutInterstitials >= config.GamesWithoutInterstital && config.IsGameLimitActive) ||
				(this.interstitialChronometer.Time > config.TimeWithoutInterstitial && config.IsTimeLimitActive))
			{
				// No-ads players skip the ad, but their counter keeps growing and the game is
				// still saved below.
				if(!ss.Save.HasNoAdsAbility())
				{
					Kilogger.Info("AdsManager :: Should show interstital");
					this.ShowInterstitial( (result) =>
						{

						if(result)
						{
							this.gamesWithoutInterstitials = 0;
							this.interstitialChronometer.Reset();
								Kilogger.Info("AdsManager :: Interstital shown, resetting count");
							// A success reports true to the caller only the first time in this
							// manager's lifetime; later successes report false.
							result = shouldShowStopAdsPopup;
							shouldShowStopAdsPopup = false;
						}
						else
						{
								Kilogger.Info("AdsManager :: Interstital wasn't shown, not resetting count and keeping for later");
						}

						ss.SaveGame((success) => { } , false);
						if(callback != null)
						{
							callback(result);
						}
					} ,
					AdsVideoEnum.interstitial_game_lost);
					return;
				}
			}

			ss.SaveGame( (success) => { } , false );
			if(callback != null)
			{
				callback(false);
			}
		}

		/// <summary>
		/// Takes the outcome as the string "true" or "false"; any other value does nothing. The
		/// callback is not cleared afterwards. On "true" the reward runs first, then AdDisplayed
		/// resets pacing and AdClosed restores portrait.
		/// </summary>
		public void RewardedAdDone(string flag)
		{
			if(rewardAdCallback != null)
			{
				if(flag.Equals("true")){

					// Reward player now
					rewardAdCallback(true);
					this.AdDisplayed();
					this.AdClosed();

				}

				if(flag.Equals("false")){
					rewardAdCallback(false);
					this.AdWillNotDisplay();
					this.AdClosed();
				}

			}
		}

		/// <summary>
		/// Both outcomes call AdWillNotDisplay only to hide the loading popup. OnAdDisplayed is not
		/// raised here; for end-game ads, pacing is reset by DisplayEndGameInterstital's callback
		/// instead.
		/// </summary>
		public void InterstitialAdDone(string flag)
		{
			if(interstitialAdCallback != null)
			{
				if(flag.Equals("true")){

					interstitialAdCallback(true);
					this.AdWillNotDisplay();

				}

				if(flag.Equals("false")){
					interstitialAdCallback(false);
					this.AdWillNotDisplay();
				}
			}
		}
	}

}
