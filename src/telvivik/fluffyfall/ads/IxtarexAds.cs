/*
 * Adapts the native publishing SDK to the game's AdsAgency interface and receives the SDK's events
 * as its IPublishingListener. Init creates the static SDK at most once. SDKReady then starts a
 * delayed availability poll, answers the init callback, sends an analytics event and hooks
 * connectivity and language changes. Availability is kept per AdsVideoEnum value, and SDK location
 * strings are parsed into that enum case-insensitively. A show call stores one pending callback,
 * which AdWasClosed, AdWillNotDisplay or OnError answers through AnswerCaller; shouldReward
 * decides the result for incentivized ads.
 */
using quarefen.core;
using quarefen.services.analytics;
using quarefen.tools.networking;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using PublishingSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.ads {
   public class IxtarexAds : AdsAgency, IPublishingListener {
      /// <summary>
      /// Static so that a second IxtarexAds reuses the one SDK instance; InitializeSDK refuses to
      /// create another while this is set.
      /// </summary>
      public static PublishingSDK.PublishingSDK sdk;

      /// <summary>
      /// This is the host MonoBehaviour that runs every coroutine here. StopAdAvailabilityCoroutine
      /// tests it with Unity's implicit bool, so a destroyed host is skipped.
      /// </summary>
      private MonoBehaviour behavior;

      private Coroutine adAvailaibilityCheckerCoroutine;

      /// <summary>
      /// Only one request can be pending at a time. A new show call overwrites this field without
      /// answering the previous request.
      /// </summary>
      private Action<bool> callbackAction;
      /// <summary>
      /// AdWillDisplay clears this and AdReward sets it. An incentivized ad therefore answers true
      /// only if AdReward arrives between display and close.
      /// </summary>
      private bool shouldReward;

      private bool isTesting;

      private MoreGamesStatus moreGamesStatus;
      private bool lastMoreGamesUpdateFired = false;
      private Coroutine moreGamesUpdateCoroutine;

      /// <summary>
      /// Holds one flag per AdsVideoEnum value, each false until the SDK reports AVAILABLE for it.
      /// </summary>
      private Dictionary<AdsVideoEnum, bool> availabilityList;

      private Action<bool> sdkInitCallback;

      private bool canBackButton = false;

      public IxtarexAds(MonoBehaviour parent, bool isTesting) {
         behavior = parent;

         this.isTesting = isTesting;

         availabilityList = new Dictionary<AdsVideoEnum, bool>();
         // Every enum value is added up front, so IsAvailable and ShowRewardedAd can use the
         // indexer without hitting a missing key.
         foreach (AdsVideoEnum v in Enum.GetValues(typeof(AdsVideoEnum))) {
            availabilityList.Add(v, false);
         }
      }

      public override void Init(Action<bool> initCallback) {
         // The callback is kept for SDKReady, which answers true. InitializeSDK answers false at
         // once if the static sdk already exists.
         sdkInitCallback = initCallback;

         InitializeSDK();
      }

      public override void Update() {
         // The Escape branch uses sdk without a null check. canBackButton is set only by
         // AdWillDisplay, which the SDK itself triggers.
         if (sdk != null) { sdk.Update(); }
         if (Input.GetKeyUp(KeyCode.Escape)) {
            if (canBackButton) {
               sdk.OnBackPressed();
               return;
            }
         }
      }



      private void InitializeSDK() {
         if (sdk != null) {
            Kilogger.Debug("IXTAREX ADS :: Sdk object already created");
            if (sdkInitCallback != null) { sdkInitCallback(false); }
            return;
         }

         string gameId = "YOUR_GAME_ID";

         GameLanguage gameLanguage = GetGameLanguage();

         // Passing this as the listener routes every SDK event back to the methods below. The init
         // callback is answered later, in SDKReady.
         sdk = PublishingSDK.PublishingSDK.CreateInstance(gameId, Application.version, gameLanguage, isTesting, this);
      }

      public void AdReward(string location) {

         Kilogger.Debug($"IXTAREX ADS :: AdReward location:{location}");

         // This only records the reward. AdWasClosed reads the flag to answer the rewarded caller.
         shouldReward = true;
      }

      public void AdWasClosed(string location, AdType adType) {
         Kilogger.Debug($"IXTAREX ADS :: AdWasClosed location:{location} adType:{adType}");

         try {
            // The parse ignores case, so "INTERSTITIAL_GAME_LOST" becomes interstitial_game_lost.
            // An unknown name throws ArgumentException, which is caught, and the finally block
            // still answers the caller.
            AdsVideoEnum adLocation = ParseEnum<AdsVideoEnum>(location);

            availabilityList[adLocation] = false;
            // The used slot is marked unavailable and queried again right away instead of at the
            // next poll. The reply comes through ReceivedAdAvailableStatus.
            sdk.CheckIncentivizedAdAvailable(adLocation.ToString());
         }
         catch (ArgumentException) {
            Kilogger.Warn($"IXTAREX ADS :: THE LOCATION {location} WAS NOT FOUND IN LOCATIONS ENUM");
         }
         finally {
            // Only INCENTIVIZED ads depend on AdReward. Any other ad type answers true once it
            // closes.
            if (adType == AdType.INCENTIVIZED) {
               AnswerCaller(shouldReward);
            }
            else {
               AnswerCaller(true);
            }

            canBackButton = false;

            AdClosing();
         }
      }

      public void AdWillDisplay(string location, AdType adType) {
         Kilogger.Debug($"IXTAREX ADS :: AdWillDisplay location:{location} adType:{adType}");

         try {
            AdsVideoEnum adLocation = ParseEnum<AdsVideoEnum>(location);

            availabilityList[adLocation] = false;
         }
         catch (ArgumentException) {
            Kilogger.Warn($"IXTAREX ADS :: THE LOCATION {location} WAS NOT FOUND IN LOCATIONS ENUM");
         }
         finally {
            // Resetting here at display means a reward recorded for an earlier ad can't carry over
            // into this ad's close.
            shouldReward = false;

            // This enables Escape forwarding in Update until the ad closes or fails to display.
            canBackButton = true;

            AdDisplaying();
         }
      }

      public void AdWillNotDisplay(string location, AdNotDisplayReason reason, AdType adType) {
         Kilogger.Debug($"IXTAREX ADS :: AdWillNotDisplay location:{location} reason:{reason} adType:{adType}");

         try {
            AdsVideoEnum adLocation = ParseEnum<AdsVideoEnum>(location);

            availabilityList[adLocation] = false;
         }
         catch (ArgumentException) {
            Kilogger.Warn($"IXTAREX ADS :: THE LOCATION {location} WAS NOT FOUND IN LOCATIONS ENUM");
         }
         finally {
            shouldReward = false;

            // A refused display answers false for every ad type and turns off Escape forwarding.
            AnswerCaller(false);

            canBackButton = false;
            AdWillNotDisplay();
         }
      }

      public void OnError(SDKErrorCode errorCode, string errorMessage) {

         Kilogger.Debug($"IXTAREX ADS :: OnError errorCode:{errorCode} errorMessage:{errorMessage}");

         // Any SDK error answers a pending caller with false. Availability flags and canBackButton
         // are left unchanged.
         shouldReward = false;

         AnswerCaller(false);
      }

      /// <summary>
      /// Answers the waiting caller once: the callback is cleared before the call, so a later close
      /// or error can't answer again, and the callback can start another ad without that request
      /// being wiped out.
      /// </summary>
      private void AnswerCaller(bool result) {
         if (callbackAction != null) {
            Action<bool> ca = callbackAction;
            callbackAction = null;
            ca(result);
         }
      }

      public void ReceivedAdAvailableStatus(string location, AdAvailableStatus status) {

         Kilogger.Debug($"IXTAREX ADS :: ReceivedAdAvailableStatus location:{location} status:{status}");

         try {
            AdsVideoEnum adLocation = ParseEnum<AdsVideoEnum>(location);

            // Only AVAILABLE sets the flag. Every other status clears it.
            if (status == AdAvailableStatus.AVAILABLE) {
               availabilityList[adLocation] = true;
            }
            else {
               availabilityList[adLocation] = false;
            }
         }
         catch (ArgumentException) {
            Kilogger.Warn($"IXTAREX ADS :: THE LOCATION {location} WAS NOT FOUND IN LOCATIONS ENUM");
         }
      }

      public void SDKReady() {
         Kilogger.Debug("IXTAREX ADS :: SDK READY");

         // The starter waits 5 seconds before the polling loop begins.
         behavior.StartCoroutine(AskAdAvailabilityCoroutineStarter());

         if (sdkInitCallback != null) { sdkInitCallback(true); }

         var analytics = Services.GetService<AnalyticsService>();

         var evt = new IxtarexSdkEvent();
         evt.success = true;
         analytics.SendEvent(evt);

         // The callback is cleared after use, so a later SDKReady does not answer Init again.
         sdkInitCallback = null;


         // Each SDKReady adds another handler here and another below; a reconnect starts a new
         // polling coroutine, which replaces the one still running.
         InternetConnectivityChecker.Instance.OnConnectionStatusChanged += (connected) => {
            if (connected) {
               behavior.StartCoroutine(AskAdAvailabilityCoroutineStarter());
            }
            else {
               StopAdAvailabilityCoroutine();
            }
         };

         DataManager.Instance.Translation.OnLanguageChanged += () => {
            if (IxtarexAds.sdk != null) {
               IxtarexAds.sdk.SetGameLanguage(this.GetGameLanguage());
            }
         };

         // The current language is pushed once now, because the handler above fires only on later
         // changes.
         if (IxtarexAds.sdk != null) {
            IxtarexAds.sdk.SetGameLanguage(this.GetGameLanguage());
         }
      }

      public override bool IsAvailable(AdsVideoEnum videoLocation) {
         // For this location the polled flag is ignored, and connectivity alone decides
         // availability.
         if (videoLocation == AdsVideoEnum.interstitial_game_lost) {
            return InternetConnectivityChecker.Instance.IsConnectedToInternet;
         }
         return availabilityList[videoLocation] && InternetConnectivityChecker.Instance.IsConnectedToInternet;
      }

      public override void ShowRewardedAd(Action<bool> callback, AdsVideoEnum videoType) {
         // Both checks must pass. Otherwise the callback is answered false at once and the SDK is
         // never called.
         if (InternetConnectivityChecker.Instance.IsConnectedToInternet && availabilityList[videoType]) {
            // The callback is stored before the SDK call, so whichever close, refusal or error
            // follows will answer this request.
            callbackAction = callback;
            sdk.ShowIncentivizedAd(videoType.ToString());
         }
         else {
            if (callback != null) { callback(false); }
         }
      }

      IEnumerator AskAdAvailabilityCoroutineStarter() {
         yield return new WaitForSeconds(5f);

         // A polling loop still running is stopped first, so only one runs and its handle is kept.
         if (adAvailaibilityCheckerCoroutine != null) { behavior.StopCoroutine(adAvailaibilityCheckerCoroutine); }
         adAvailaibilityCheckerCoroutine = behavior.StartCoroutine(AskAdAvailability());
      }

      private void StopAdAvailabilityCoroutine() {
         if (behavior && adAvailaibilityCheckerCoroutine != null) {
            behavior.StopCoroutine(adAvailaibilityCheckerCoroutine);
         }

         // Every flag is cleared, so IsAvailable reports false while offline until polling resumes
         // and the SDK reports again.
         foreach (AdsVideoEnum v in Enum.GetValues(typeof(AdsVideoEnum))) {
            availabilityList[v] = false;
         }

      }

      private IEnumerator AskAdAvailability() {

         while (true) {
            // Each round queries every enum value and then waits timeoutInSec of unscaled time.
            // Setting Time.timeScale to zero therefore does not stop the polling.
            foreach (AdsVideoEnum v in Enum.GetValues(typeof(AdsVideoEnum))) {
               sdk.CheckIncentivizedAdAvailable(v.ToString());
            }

            yield return new WaitForSecondsRealtime(timeoutInSec);
         }
      }

      public static T ParseEnum<T>(string value) {
         // The true argument makes matching case-insensitive. A null value throws
         // ArgumentNullException, a subclass of ArgumentException, so the callers' catch blocks
         // handle it too.
         return (T)Enum.Parse(typeof(T), value, true);
      }

      public void BannerWillExpand() {

      }

      public void BannerWasMinimized() {

      }

      #region IPrincipalSDK

      public override void Pause() {
         if (sdk != null) { sdk.Pause(); }
      }

      public override void Resume() {
         if (sdk != null) { sdk.Resume(); }
      }

      public override void Quit() {
         if (sdk != null) { sdk.Close(); }
      }

      public override void IAPdone(string id, float price, bool isARestore, string isoCurrency) {
         if (sdk != null) {
            if (isARestore) {
               sdk.SendPurchaseEvent(id, PurchaseAction.RESTORE, price, isoCurrency);
            }
            else {
               sdk.SendPurchaseEvent(id, PurchaseAction.NEW_PURCHASE, price, isoCurrency);
            }
         }
      }

      #endregion

      #region IMoreGames

      public void MoreFreeGamesStatusChanged(MoreFreeGamesStatus status) {
         // The delivery flag is reset, then the status is stored and passed to the base class. A
         // fresh 10-second check replaces any earlier one.
         lastMoreGamesUpdateFired = false;
         // The two enums are converted by numeric value, so their member values must correspond.
         moreGamesStatus = (MoreGamesStatus)status;

         MoreGamesStatusChanged((MoreGamesStatus)status);
         if (moreGamesUpdateCoroutine != null) {
            behavior.StopCoroutine(moreGamesUpdateCoroutine);
            moreGamesUpdateCoroutine = null;
         }

         moreGamesUpdateCoroutine = behavior.StartCoroutine(UpdateMoreGamesStatusCoroutine());
      }

      protected override void OnMoreGamesStatusEventFired() {
         // This marks the current status as delivered, so the pending 10-second check won't send
         // it again.
         lastMoreGamesUpdateFired = true;
      }

      IEnumerator UpdateMoreGamesStatusCoroutine() {
         yield return new WaitForSeconds(10f);

         // If nothing marked the status as delivered, the same status is sent again. That restarts
         // the 10-second check, and the cycle repeats until delivery is marked.
         if (!lastMoreGamesUpdateFired) {
            MoreFreeGamesStatusChanged((MoreFreeGamesStatus)moreGamesStatus);
         }
      }

      public override void ShowMoreGames() {
         if (sdk != null) {
            sdk.ShowMoreFreeGames();
         }
      }

      #endregion

      #region IInterstitial

      public override void ShowNonIVAd(AdsVideoEnum videoLocation, Action<bool> callback) {
         // Unlike ShowRewardedAd, only connectivity is checked here; the availability flags are
         // not consulted.
         if (InternetConnectivityChecker.Instance.IsConnectedToInternet) {
            callbackAction = callback;
            sdk.ShowInterstitial(videoLocation.ToString());
         }
         else {
            if (callback != null) { callback(false); }
         }
      }

      #endregion

      private GameLanguage GetGameLanguage() {
         // ENGLISH is the fallback for any saved language that has no case below.
         GameLanguage gameLanguage = GameLanguage.ENGLISH;

         SaveService save = Services.GetService<SaveService>();
         switch (save.Global.content.settings.language) {
            case Settings.Language.eng:
               gameLanguage = GameLanguage.ENGLISH;
               break;
            case Settings.Language.fre:
               gameLanguage = GameLanguage.FRENCH;
               break;
            case Settings.Language.ger:
               gameLanguage = GameLanguage.GERMAN;
               break;
            case Settings.Language.ind:
               gameLanguage = GameLanguage.INDONESIAN;
               break;
            case Settings.Language.ita:
               gameLanguage = GameLanguage.ITALIAN;
               break;
            case Settings.Language.jpn:
               gameLanguage = GameLanguage.JAPANESE;
               break;
            case Settings.Language.kor:
               gameLanguage = GameLanguage.KOREAN;
               break;
            // The Brazilian Portuguese setting maps to the SDK's single PORTUGUESE value.
            case Settings.Language.por_BR:
               gameLanguage = GameLanguage.PORTUGUESE;
               break;
            case Settings.Language.rus:
               gameLanguage = GameLanguage.RUSSIAN;
               break;
            case Settings.Language.spa:
               gameLanguage = GameLanguage.SPANISH;
               break;
            case Settings.Language.tha:
               gameLanguage = GameLanguage.THAI;
               break;
            case Settings.Language.tur:
               gameLanguage = GameLanguage.TURKISH;
               break;
            case Settings.Language.zho_CN:
               gameLanguage = GameLanguage.CHINESE_SIMPLIFIED;
               break;
            case Settings.Language.zho_TW:
               gameLanguage = GameLanguage.CHINESE_TRADITIONAL;
               break;
            default:
               break;
         }

         return gameLanguage;
      }

   }
}
