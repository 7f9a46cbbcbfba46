/*
 * Drives the game's startup as a state machine, one step at a time. The steps are: data and global
 * save, remote settings, legal popups, ads, Facebook, authentication, game save, IAP, and a final
 * save before the caller's callback runs. Each step moves to the next through DelayInvoke with
 * SPLASH_BREATH_TIME, so there is a short pause between every pair of states. Some steps move on
 * only from inside a completion callback (global load, legal popup, game load, final save); the
 * rest start their work and move on without waiting for it to finish.
 */
namespace telvivik.fluffyfall.splash
{
    using UnityEngine;
    using telvivik.fluffyfall.ui;
    using quarefen.core;
    using telvivik.fluffyfall.missions;

    /// <summary>
    /// Sequenatially Load every dependances in the game.
    /// </summary>
    public class SplashProcessNoCloud : StateMachine<SplashProcessState>
    {
        [SerializeField] ConsentPopup consentPopup;
        [SerializeField] GDPRPopup gDPRPopup;
        /// <summary>
        /// Pause before each state change; the nine transitions add up to 9 × 0.2 = 1.8 of pause in
        /// total.
        /// </summary>
        const float SPLASH_BREATH_TIME = 0.2f;

        System.Action callback;
        telvivik.fluffyfall.services.save.SaveService saveService;
        // LAUNCHING PROCESS ------------------------------------------------------------
        public void StartProcess(System.Action callback)
        {
            Kilogger.Info("START SPLASH PROCESS");
            this.callback = callback;
            saveService = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.InitData);
            }, SPLASH_BREATH_TIME);
        }

        void InitData_EnterState()
        {
            Kilogger.Info("SPLASH PROCESS :: INIT DATA");
            telvivik.fluffyfall.data.DataManager.Instance.Init();
            saveService = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
            saveService.LoadGlobal(() =>
            {
                var global = saveService.Global;

                // On first launch the language follows the device's system language, and any
                // language not listed falls back to English; otherwise the language saved in
                // settings is restored.
                if (global.content.FTUE)
                {
                    switch (Application.systemLanguage)
                    {
                        case SystemLanguage.Indonesian:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.ind);
                            break;
                        case SystemLanguage.Italian:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.ita);
                            break;
                        case SystemLanguage.Japanese:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.jpn);
                            break;
                        case SystemLanguage.Korean:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.kor);
                            break;
                        // Every Portuguese system language maps to the Brazilian Portuguese
                        // setting.
                        case SystemLanguage.Portuguese:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.por_BR);
                            break;
                        case SystemLanguage.Russian:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.rus);
                            break;
                        case SystemLanguage.Spanish:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.spa);
                            break;
                        case SystemLanguage.Thai:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.tha);
                            break;
                        case SystemLanguage.Turkish:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.tur);
                            break;
                        case SystemLanguage.ChineseSimplified:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.zho_CN);
                            break;
                        case SystemLanguage.ChineseTraditional:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.zho_TW);
                            break;
                        case SystemLanguage.German:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.ger);
                            break;
                        case SystemLanguage.French:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.fre);
                            break;
                        default:
                            telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(telvivik.fluffyfall.data.Settings.Language.eng);
                            break;
                    }
                }
                else
                {
                    telvivik.fluffyfall.data.DataManager.Instance.Translation.SetLanguage(global.content.settings.language);
                }

                // Moves on only from inside the load callback, so the later steps never start before the
                // global save is available.
                this.DelayInvoke(() =>
                {
                    SetState(SplashProcessState.InitRemoteSettings);
                }, SPLASH_BREATH_TIME);
            });
        }

        /// <summary>
        /// At most one popup is shown, and the GameObject of each popup not shown is destroyed in
        /// every branch. The EULA consent popup comes first. The GDPR popup appears only if the
        /// EULA is already accepted, GDPR is not, and the remote data enables it. The process waits
        /// on the popup's confirm callback before going to InitAds, so without a confirmation it
        /// stays in this state.
        /// </summary>
        void LegalStep_EnterState()
        {
            var globalSave = saveService.Global;
            var gdprRemoteData = quarefen.core.remote.RemoteModels.GetRemoteModel<telvivik.fluffyfall.remote.GDPRRemoteData>();
            if (!globalSave.content.isEULAAccepted)
            {
                Destroy(gDPRPopup.gameObject);
                consentPopup.Show(() =>{
                    globalSave.content.isEULAAccepted = true;
                    // Accepting the consent popup counts as GDPR acceptance only when the remote
                    // data has the GDPR popup enabled. Otherwise isGDPRAccepted becomes false, and
                    // if a later launch finds the popup enabled, the else-if branch shows the GDPR
                    // popup then.
                    globalSave.content.isGDPRAccepted = gdprRemoteData.activateGDPRPopup;
                    this.DelayInvoke(() =>
                    {
                        SetState(SplashProcessState.InitAds);
                    }, SPLASH_BREATH_TIME);
                });
            }
            else if (!globalSave.content.isGDPRAccepted && gdprRemoteData.activateGDPRPopup)
            {
                Destroy(consentPopup.gameObject);
                gDPRPopup.Show(() =>{
                    globalSave.content.isGDPRAccepted = true;
                    this.DelayInvoke(() =>
                    {
                        SetState(SplashProcessState.InitAds);
                    }, SPLASH_BREATH_TIME);
                });
            }
            else
            {
                Destroy(consentPopup.gameObject);
                Destroy(gDPRPopup.gameObject);
                this.DelayInvoke(() =>
                {
                    SetState(SplashProcessState.InitAds);
                }, SPLASH_BREATH_TIME);
            }
        }

        /// <summary>
        /// FetchAll's completion is not awaited; LegalStep, which reads GDPRRemoteData, follows
        /// after one breath delay.
        /// </summary>
        void InitRemoteSettings_EnterState()
        {
            quarefen.core.remote.RemoteModels.FetchAll();
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.LegalStep);
            }, SPLASH_BREATH_TIME);
        }

        /// <summary>
        /// Ads initialisation is not awaited; a failure is only logged, and the process moves on to
        /// InitFB after the breath delay either way.
        /// </summary>
        void InitAds_EnterState()
        {
            Kilogger.Info("SPLASH PROCESS :: INIT ADS");
            telvivik.fluffyfall.ads.AdsManager.Instance.Initialize((success) =>
            {
                if (!success)
                {
                    // AD NETWORK COULD NOT BE INITIALIZED FOR SOME REASON...
                    Kilogger.Error("SPLASH PROCESS :: ADS INITIALIZATION FAILED");
                }
            });
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.InitFB);
            }, SPLASH_BREATH_TIME);
        }

        /// <summary>
        /// Facebook init is not awaited either: success is logged, failure is ignored, and
        /// Authentication follows after the delay.
        /// </summary>
        void InitFB_EnterState()
        {
            Kilogger.Info("SPLASH PROCESS :: INIT FB");
            telvivik.fluffyfall.social.FacebookManager.Instance.Init((success) =>
            {
                if (success) {
                    Kilogger.Info("SPLASH PROCESS :: FB INITIALIZATION COMPLETED");
                }
            });
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.Authentication);
            }, SPLASH_BREATH_TIME);
        }

        /// <summary>
        /// Skips sign-in entirely once authenticationRefused is set in the global save, which any
        /// failed sign-in does. Only a success here sets the flag back to false, so once it is true
        /// this step never resets it. The state moves on without waiting for the result, so
        /// LoadSave may run before authentication finishes.
        /// </summary>
        void Authentication_EnterState()
        {
            Kilogger.Info("SPLASH PROCESS :: AUTHENTICATION");
            if (!saveService.Global.content.authenticationRefused) {
                telvivik.fluffyfall.data.DataManager.Instance.AuthenticateUser((success, error, msg) =>
                {
                    if (success) {
                        Kilogger.Info("SPLASH PROCESS :: AUTHENTICATE SIMPLE PROCESS :: AUTHENTICATION SUCCESS");
                        saveService.Global.content.authenticationRefused = false;
                    } else {
                        Kilogger.Info("SPLASH PROCESS :: AUTHENTICATE SIMPLE PROCESS :: AUTHENTICATION FAILED : " + msg);
                        saveService.Global.content.authenticationRefused = true;
                    }
                });
            }
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.LoadSave);
            }, SPLASH_BREATH_TIME);
        }
            
        /// <summary>
        /// Shared by both LoadSave branches: it runs directly when the user is already signed in,
        /// or as an OnUserSignedIn handler when sign-in has not completed yet.
        /// </summary>
        void UpdateAchievementsFromStore()
        {
            MissionsAndAchievementsManager.Instance.UpdateAchivementsFromStore();
        }

        void LoadSave_EnterState()
        {
            Kilogger.Info("SPLASHPROCESS :: LOADGAMENOCLOUD");
            // A local that shadows the saveService field; the code below uses this one.
            var saveService = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
            saveService.LoadSave((localSuccess) =>
            {
                // try to load locally
                if (localSuccess)
                {
                    Kilogger.Info("SPLASHPROCESS :: LOADGAMENOCLOUD :: LOADING LOCAL SUCCESS");
                    // Authentication may still be running at this point, so both paths end in the
                    // achievements update, either now or on sign-in.
                    if (telvivik.fluffyfall.data.DataManager.Instance.IsUserAuthenticated)
                    {
                        UpdateAchievementsFromStore();
                    }
                    else
                    {
                        telvivik.fluffyfall.data.DataManager.Instance.OnUserSignedIn += UpdateAchievementsFromStore;
                    }
                }
                else
                {
                    Kilogger.Warn("SPLASHPROCESS :: LOADGAMENOCLOUD :: LOADING FAILED");
                    // should only happen once, when installing the application new
                    if (saveService.Global.content.FTUE) {
                        Kilogger.Info("SPLASHPROCESS :: LOADGAMENOCLOUD :: LOADING LOCAL FAILED BUT FTUE");
                    } else {
                        Kilogger.Error("SPLASHPROCESS :: NOT FIRST LAUNCH AND FAILED TO LOAD !!!!!!!!! FIX THIS SHIT NOW !!!!!!!! ");
                        Debug.LogException(new System.Exception("SPLASH PROCESS :: NOT FIRST LAUNCH AND FAILED TO LOAD !!! FIX THIS SHIT NOW !!!"));
                    }
                }

                this.DelayInvoke(() =>
                {
                    SetState(SplashProcessState.InitIAP);
                }, SPLASH_BREATH_TIME);
            });
        }

        /// <summary>
        /// IAP init is not awaited; Over follows after the breath delay whether or not the done log
        /// has appeared.
        /// </summary>
        void InitIAP_EnterState()
        {
            Kilogger.Info("SPLASH PROCESS :: INIT IAP");
            telvivik.fluffyfall.iap.IAPManager.Instance.Init(() =>
            {
                Kilogger.Info("SPLASH PROCESS :: INIT IAP DONE");
            });
            this.DelayInvoke(() =>
            {
                SetState(SplashProcessState.Over);
            }, SPLASH_BREATH_TIME);
        }

        /// <summary>
        /// Final step: starts the missions manager, saves the global data without waiting, and
        /// unblocks game saves. It then saves the game and calls the stored callback from that
        /// save's completion, whatever its success value.
        /// </summary>
        void Over_EnterState()
        {
            MissionsAndAchievementsManager.Instance.Init();
            saveService.SaveGlobal( () => {
                Kilogger.Info("SPLASHPROCESS :: OVER_ENTERSTATE :: GLOBAL SAVED");
            });
            saveService.UnblockGameSaves();
            saveService.SaveGame((success) => {
                Kilogger.Info("SPLASHPROCESS :: OVER_ENTERSTATE :: GAME SAVED " + success.ToString());
                callback.Invoke();
            }, true);
        }
    }
}
