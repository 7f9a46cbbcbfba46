/*
 * Drives a full-screen reveal of a fluffy skin. One of the Prepare methods picks which buttons
 * show and stores the callbacks they fire, and Show then applies the skin and starts a coroutine.
 * That coroutine lights the matching environment, slides the UI in, and grows and spins the fluffy
 * along two curves. Buttons and the Escape key go through private handlers that report any pending
 * retry analytics event, optionally close the screen, and invoke a stored callback. Show sets no
 * callbacks, so a Prepare call is expected before it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.gallery;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using quarefen.core;
using quarefen.tools.networking;
using quarefen.services.analytics;
using telvivik.fluffyfall.skins;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.ui
{
    public class TurnaroundScreenController : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so the animator parameter is set by id rather than looked up by string on
        /// every reveal.
        /// </summary>
        private static int IS_IN = Animator.StringToHash("isIN");

        /// <summary>
        /// Length in seconds of the reveal loop, over which both curves are sampled from 0 towards
        /// 1. At 0 the loop never runs, so the fluffy stays at the zero scale the reveal starts
        /// from.
        /// </summary>
        [Range( 0, 10 )]
        [SerializeField]
        private float animationTime;

        /// <summary>
        /// Root of the whole screen. Update checks its active state before handling Escape, and
        /// every close path deactivates it.
        /// </summary>
        [SerializeField]
        private GameObject activationGO;

        /// <summary>
        /// Only PrepareIAPUI enables this listener; the other Prepare methods disable it.
        /// </summary>
        [SerializeField]
        private AudioListener CameraListener;

        /// <summary>
        /// Each environment must have at least two children, index 0 and index 1. Awake and every
        /// close path switch both off, and the reveal coroutine switches on the ones that match the
        /// reveal.
        /// </summary>
        [Header("Environment")]
        [SerializeField]
        private GameObject worldClassic;
        [SerializeField]
        private GameObject worldNew;
        [SerializeField]
        private GameObject worldShiny;

        [Header("fluffy")]
        [SerializeField]
        private FluffyAppearanceController fluffyAppearance;
        [SerializeField]
        private FluffyTouchOrbit fluffyOrbit;

        /// <summary>
        /// Both curves take a normalized time in [0,1). rotationCurveY returns degrees about the Y
        /// axis and scaleCurve a uniform scale factor.
        /// </summary>
        [SerializeField]
        private AnimationCurve rotationCurveY;
        [SerializeField]
        private AnimationCurve scaleCurve;

        [Header("UI")]
        [SerializeField]
        private GalleryControlPanel controlPanel;
        [SerializeField]
        private GalleryFluffyNamePanel namePanel;
        [SerializeField]
        private Animator uiAnimator;
        [SerializeField]
        private Button quitButton;
        [SerializeField]
        private Animator rainbowAnimator;

        [Header("Gatcha UI")]
        [SerializeField]
        private CanvasGroup interactableGroup;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private GameObject gatchaButtonsRow;
        [SerializeField]
        private Button galleryButton;
        [SerializeField]
        private Button playButton;
        
        [SerializeField]
        private Button tryAgainButton;
        [SerializeField]
        private Button tryAgainFreeButton;
        

        /// <summary>
        /// Callbacks persist across Prepare calls, because each Prepare method overwrites only the
        /// ones it takes. For example, PrepareIAPUI leaves backCallback as an earlier call set it.
        /// </summary>
        private Action quitCallback;
        private Action backCallback;
        private Action tryAgainCallback;
        private Action galleryCallback;
        private Action playCallback;
        /// <summary>
        /// When true, both animation loops only scale the fluffy and leave its rotation alone; Show
        /// resets it to false.
        /// </summary>
        private bool disableRotationAnim;
        /// <summary>
        /// Pending analytics event for the ad-based retry offer. While it is non-null, any exit
        /// handler sends it.
        /// </summary>
        private PointcutEvent retryGatchaPointcut;
        private SaveService saveService;
        /// <summary>
        /// Gates the Escape key in Update. Cleared while a retry runs, and restored when the ad
        /// fails or the no-internet popup is dismissed.
        /// </summary>
        private bool canBackButton;

        /// <summary>
        /// Puts the screen into its closed state and wires input once. Drag events from the control
        /// panel go straight to the orbit controller. Both retry buttons share one handler, which
        /// itself chooses between a free and an ad-based retry.
        /// </summary>
        public void Awake()
        {
            saveService = Services.GetService<SaveService>();
            worldClassic.transform.GetChild(0).gameObject.SetActive(false);
            worldShiny.transform.GetChild(0).gameObject.SetActive(false);
            worldNew.transform.GetChild(0).gameObject.SetActive(false);
            worldClassic.transform.GetChild(1).gameObject.SetActive(false);
            worldShiny.transform.GetChild(1).gameObject.SetActive(false);
            worldNew.transform.GetChild(1).gameObject.SetActive(false);
            rainbowAnimator.SetTrigger("Close");
            activationGO.SetActive(false);
            controlPanel.OnBeginDragEvent += fluffyOrbit.BeginDrag;
            controlPanel.OnEndDragEvent += fluffyOrbit.EndDrag;
            controlPanel.OnDragEvent += fluffyOrbit.Drag;
            controlPanel.OnTouch += () => 
            {
                OnTouch();
                fluffyOrbit.Touch();
            };
            backButton.onClick.AddListener( ()=> Back() );
            tryAgainButton.onClick.AddListener(() => TryAgainGatcha());
            galleryButton.onClick.AddListener( ()=>OpenGallery()  );
            playButton.onClick.AddListener( () => Play() );
            quitButton.onClick.AddListener(()=> Quit());
            tryAgainFreeButton.onClick.AddListener(() => TryAgainGatcha());
        }
        /// <summary>
        /// First-time reveal: only the quit button shows, and okCallback fires after the screen
        /// hides.
        /// </summary>
        public void PrepareFTUEGatchaUI(Action okCallback)
        {
            quitCallback = okCallback;
            backButton.gameObject.SetActive(false);
            gatchaButtonsRow.gameObject.SetActive(false);
            playButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(true);
            tryAgainButton.gameObject.SetActive(false);
            tryAgainFreeButton.gameObject.SetActive(false);
            CameraListener.enabled = false;
        }

        /// <summary>
        /// quitCallback may be null, in which case Quit only hides the screen. The play and gallery
        /// buttons are not touched here.
        /// </summary>
        public void PrepareIAPUI(Action quitCallback = null)
        {
            this.quitCallback = quitCallback;
            backButton.gameObject.SetActive(false);
            gatchaButtonsRow.SetActive(false);
            quitButton.gameObject.SetActive(true);
            tryAgainButton.gameObject.SetActive(false);
            tryAgainFreeButton.gameObject.SetActive(false);
            CameraListener.enabled = true;
        }

        /// <summary>
        /// Free reveal: back, the gatcha row and play are shown, and the gallery button keeps its
        /// current state. Both retry buttons are hidden here and decided later by the reveal
        /// coroutine.
        /// </summary>
        public void PrepareFreeGatchaUI(Action backButtonCallback = null, Action galleryButtonCallback = null, Action playButtonCallback = null)
        {
            backCallback = backButtonCallback;
            galleryCallback = galleryButtonCallback;
            playCallback = playButtonCallback;

            backButton.gameObject.SetActive(true);
            gatchaButtonsRow.gameObject.SetActive(true);
            playButton.gameObject.SetActive(true);
            quitButton.gameObject.SetActive(false);
            tryAgainButton.gameObject.SetActive(false);
            tryAgainFreeButton.gameObject.SetActive(false);
            CameraListener.enabled = false;
        }
        /// <summary>
        /// Paid reveal: also stores the retry callback, which TryAgainGatchaCoroutine invokes after
        /// the screen closes. The play button's visibility is left as it was.
        /// </summary>
        public void PreparePaidGatchaUI(Action backButtonCallback = null, Action viewInGalleryCallback = null, Action TryAgainCallback = null, Action playButtonCallback = null)
        {
            backCallback = backButtonCallback;
            galleryCallback = viewInGalleryCallback;
            tryAgainCallback = TryAgainCallback;
            playCallback = playButtonCallback;
            
            backButton.gameObject.SetActive(true);
            gatchaButtonsRow.gameObject.SetActive(true);
            galleryButton.gameObject.SetActive(true);
            tryAgainButton.gameObject.SetActive(false);
            tryAgainFreeButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(false);

            CameraListener.enabled = false;
        }
        
        /// <summary>
        /// Resets per-reveal state first, so a leftover pointcut, locked input or disabled rotation
        /// from a previous reveal does not carry over. canRetry allows a retry button to appear;
        /// isNew picks the environment and, together with IsShiny, the rainbow effect.
        /// </summary>
        public void Show(Skin skin, bool canRetry = false, bool isNew = false)
        {
            canBackButton = true;
            activationGO.SetActive(true);
            retryGatchaPointcut = null;
            interactableGroup.interactable = true;
            disableRotationAnim = false;

            namePanel.UpdateName( skin, false, isNew, true );
            namePanel.UpdateScale( 1.0f );
            fluffyAppearance.SetSkin(skin, false, false);
            fluffyAppearance.SetOwned( true );
            fluffyAppearance.SetShiny( skin.IsShiny );

            StartCoroutine(FluffyOpenAnimationCoroutine(skin, canRetry, isNew ));
        }

        #region Update methods, Fluffy animation + rotation
        /// <summary>
        /// Escape acts like whichever of back or quit is visible, but only while the screen is open
        /// and no retry is in progress.
        /// </summary>
        void Update()
        {
            if ( this.activationGO.activeSelf && canBackButton )
            {
                if ( Input.GetKeyUp( KeyCode.Escape ) )
                {
                    if(backButton.gameObject.activeInHierarchy)
                    {
                        Back();
                    }
                    if ( quitButton.gameObject.activeInHierarchy )
                    {
                        Quit();
                    }
                }
            }
        }
        IEnumerator FluffyOpenAnimationCoroutine(Skin skin, bool canRetry = false, bool isNew = false)
        {
            float elapse = 0;
            float lerp = 0;

            // Starts from zero scale so the loop below grows the fluffy in; the rainbow fires only
            // for a skin that is both new and shiny.
            fluffyAppearance.transform.localScale = Vector3.zero;
            if ( skin.IsShiny && isNew )
            {
                rainbowAnimator.SetTrigger( "Rainbow" );
            }

            yield return new WaitForSeconds(0.1f);
            
            // A skin shown with isNew false gets the classic world. A new shiny skin gets the
            // shiny world, and any other new skin gets the new world.
            if (!isNew)
            {
                worldClassic.gameObject.transform.GetChild(0).gameObject.SetActive(true);
                worldClassic.gameObject.transform.GetChild(1).gameObject.SetActive(true);
            }
            else if (skin.IsShiny)
            {
                worldShiny.gameObject.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                worldNew.gameObject.transform.GetChild(0).gameObject.SetActive(true);
                worldNew.gameObject.transform.GetChild(1).gameObject.SetActive(true);
            }

            // For a new shiny skin, the shiny world's second child appears 1.65s after the first,
            // and the UI slides in only after that delay.
            if (isNew && skin.IsShiny)
            {
                yield return new WaitForSeconds(1.65f);
                worldShiny.gameObject.transform.GetChild(1).gameObject.SetActive(true);
            }
                
            uiAnimator.SetBool( IS_IN, true );

            // With an ad ready, a player holding the free-retry attribute gets the free button,
            // and anyone else gets the ad button plus a pending pointcut. With no ad ready, only
            // the free button can appear. Wherever a retry button is set here, its visibility
            // follows canRetry.
            bool showTryAgainButton = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.gatcha_replace_fluffy);
            if (showTryAgainButton)
            {
                if ( saveService.Save.HasSkinAttribute( Attribute.freeRetryGatcha ) )
                {
                    tryAgainFreeButton.gameObject.SetActive( canRetry );
                }
                else if ( AdsManager.Instance != null )
                {
                    if ( canRetry )
                    {
                        retryGatchaPointcut = new PointcutEvent() { pointcut = AdsVideoEnum.gatcha_replace_fluffy.ToString()};
                    }
                    tryAgainButton.gameObject.SetActive( canRetry );
                }
            }
            else 
            {
                tryAgainButton.gameObject.SetActive(false);
                if ( saveService.Save.HasSkinAttribute( Attribute.freeRetryGatcha ) )
                {
                    tryAgainFreeButton.gameObject.SetActive(canRetry);
                }
            }


            // Worked example: with animationTime 2 at 60 fps, after 30 frames elapse is about 0.5
            // and lerp 0.25. The last sampled lerp is below 1, so the curves' values at exactly 1
            // are never applied.
            while (elapse < animationTime)
            {
                lerp = elapse / animationTime;

                if (!disableRotationAnim )
                {
                    fluffyAppearance.transform.rotation = Quaternion.Euler(
                        Vector3.up * rotationCurveY.Evaluate( lerp ));
                }
                fluffyAppearance.transform.localScale = Vector3.one * scaleCurve.Evaluate( lerp );
                
                elapse += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Same grow-and-spin loop without the environment and button setup; it starts from lerp 0
        /// each time it runs.
        /// </summary>
        IEnumerator FluffyAnimationCoroutine()
        {
            float elapse = 0;
            float lerp = 0;

            while (elapse < animationTime)
            {
                lerp = elapse / animationTime;
                
                if (!disableRotationAnim)
                {
                    fluffyAppearance.transform.rotation = Quaternion.Euler(
                        Vector3.up * rotationCurveY.Evaluate(lerp));
                }
                fluffyAppearance.transform.localScale = Vector3.one * scaleCurve.Evaluate(lerp);

                elapse += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        void OnTouch()
        {

        }

        #endregion

        #region ButtonCallbacks
        /// <summary>
        /// Reports an untaken ad retry offer before closing. It then clears every environment,
        /// shows the rate-me prompt, and calls backCallback last, once the screen is already
        /// inactive.
        /// </summary>
        private void Back()
        {
            if ( retryGatchaPointcut != null )
            {
                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
            }
            worldClassic.transform.GetChild(0).gameObject.SetActive(false);
            worldShiny.transform.GetChild(0).gameObject.SetActive(false);
            worldNew.transform.GetChild(0).gameObject.SetActive(false);
            worldClassic.transform.GetChild(1).gameObject.SetActive(false);
            worldShiny.transform.GetChild(1).gameObject.SetActive(false);
            worldNew.transform.GetChild(1).gameObject.SetActive(false);
            rainbowAnimator.SetTrigger( "Close" );
            activationGO.SetActive( false );
            UIManager.Instance.RateMe.Show();

            backCallback?.Invoke();
        }

        /// <summary>
        /// Leaves the screen open; the callback alone decides what happens next.
        /// </summary>
        private void OpenGallery()
        {
            if ( retryGatchaPointcut != null )
            {
                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
            }
            galleryCallback?.Invoke();
        }

        /// <summary>
        /// Like OpenGallery, sends any pending pointcut and keeps the screen open for the callback
        /// to handle.
        /// </summary>
        private void Play()
        {
            if ( retryGatchaPointcut != null )
            {
                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
            }
            playCallback?.Invoke();
        }

        /// <summary>
        /// Hide runs before the callback. A callback that calls Show again straight away, as a skin
        /// cycler does, therefore reopens the screen instead of having it closed right after.
        /// </summary>
        private void Quit()
        {
            if ( retryGatchaPointcut != null )
            {
                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
            }
            Hide();
            quitCallback?.Invoke();
        }

        /// <summary>
        /// Clears every scene and hides the screen, sending nothing and calling no callback: the UI
        /// manager closes a reveal left open when it shows another screen.
        /// </summary>
        public void Hide()
        {
            worldClassic.transform.GetChild(0).gameObject.SetActive(false);
            worldShiny.transform.GetChild(0).gameObject.SetActive(false);
            worldNew.transform.GetChild(0).gameObject.SetActive(false);
            worldClassic.transform.GetChild(1).gameObject.SetActive(false);
            worldShiny.transform.GetChild(1).gameObject.SetActive(false);
            worldNew.transform.GetChild(1).gameObject.SetActive(false);
            rainbowAnimator.SetTrigger( "Close" );
            activationGO.SetActive( false );
        }


        /// <summary>
        /// Locks input first so the fade and ad cannot be interrupted. The free-retry attribute
        /// skips both the ad and the connectivity check. Otherwise the ad needs a connection and an
        /// available rewarded video, and failing either shows the no-internet popup.
        /// </summary>
        private void TryAgainGatcha()
        {
            interactableGroup.interactable = false;
            canBackButton = false;
            if ( saveService.Save.HasSkinAttribute( Attribute.freeRetryGatcha ) )
            {
                StartCoroutine( TryAgainGatchaDisableFluffy(() => {
                    StartCoroutine(TryAgainGatchaCoroutine());
                }) );
            }
            else if ( InternetConnectivityChecker.Instance.IsConnectedToInternet && AdsManager.Instance.IsAdAvailable( AdsVideoEnum.gatcha_replace_fluffy ) )
            {
                StartCoroutine( TryAgainGatchaDisableFluffy(()=>
                {
                    // The ad starts only after the fluffy has faded out, because this runs as the
                    // fade coroutine's callback.
                    AdsManager.Instance.ShowRewardedAd( ( success ) =>
                    {
                        retryGatchaPointcut.skipped = !success;
                        if ( success )
                        {
                            // On success the event is sent as triggered and cleared before the
                            // reroll, so no exit handler reports it again.
                            if ( retryGatchaPointcut != null )
                            {
                                retryGatchaPointcut.triggered = true;
                                retryGatchaPointcut.skipped = false;
                                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
                            }
                            retryGatchaPointcut = null;
                            StartCoroutine( TryAgainGatchaCoroutine() );
                        }
                        else
                        {
                            // On failure the event is reported as skipped and input is unlocked. A
                            // fresh pointcut and ad button are set up only if another ad is ready,
                            // then the fluffy fades back in.
                            if ( retryGatchaPointcut != null )
                            {
                                retryGatchaPointcut.triggered = true;
                                retryGatchaPointcut.skipped = true;
                                Services.GetService<AnalyticsService>().SendEvent( retryGatchaPointcut );
                            }
                            interactableGroup.interactable = true;
                            canBackButton = true;
                            bool adAvailable = AdsManager.Instance.IsAdAvailable( AdsVideoEnum.gatcha_replace_fluffy );
                            retryGatchaPointcut = null;
                            if ( adAvailable )
                            {
                                retryGatchaPointcut = new PointcutEvent() { pointcut = AdsVideoEnum.gatcha_replace_fluffy.ToString() };
                            }
                            tryAgainButton.gameObject.SetActive(adAvailable);
                            StartCoroutine( TryAgainGatchaReEnableFluffy() );
                        }
                    }, AdsVideoEnum.gatcha_replace_fluffy );
                }) );
                
                

            }
            else 
            {
                // Dismissing the popup hides the ad retry button and unlocks input. No fade ran in
                // this branch, so the fluffy needs no restoring.
                UIManager.Instance.Popup.DisplayPopup( DataManager.Instance.Translation["NO INTERNET"], DataManager.Instance.Translation["OK"], () => 
                {
                    tryAgainButton.gameObject.SetActive( false );
                    interactableGroup.interactable = true;
                    canBackButton = true;
                    
                } );
            }
        }

        /// <summary>
        /// Counterpart of TryAgainGatchaDisableFluffy: fades the fluffy back to its owned look and
        /// tweens its rotation to zero over 0.3s with DOTween. Nothing follows the 1s wait.
        /// </summary>
        private IEnumerator TryAgainGatchaReEnableFluffy()
        {
            fluffyAppearance.FadeOwned();
            fluffyAppearance.transform.DORotate( Vector3.zero, 0.3f );
            yield return new WaitForSeconds(1.0f);
        }

        /// <summary>
        /// Fades the fluffy to its unowned look and straightens it. It then waits 1s, well past the
        /// 0.3s rotation tween, before running callback.
        /// </summary>
        private IEnumerator TryAgainGatchaDisableFluffy( Action callback )
        {
            fluffyAppearance.FadeUnOwned();
            fluffyAppearance.transform.DORotate( Vector3.zero, 0.3f );
            yield return new WaitForSeconds( 1.0f );
            callback();
        }

        /// <summary>
        /// Waits for the end of the frame and closes the screen exactly as Hide does. It then
        /// invokes tryAgainCallback, which only PreparePaidGatchaUI sets; with no callback stored,
        /// the screen simply closes.
        /// </summary>
        private IEnumerator TryAgainGatchaCoroutine()
        {
            yield return new WaitForEndOfFrame();

            worldClassic.transform.GetChild(0).gameObject.SetActive(false);
            worldShiny.transform.GetChild(0).gameObject.SetActive(false);
            worldNew.transform.GetChild(0).gameObject.SetActive(false);
            worldClassic.transform.GetChild(1).gameObject.SetActive(false);
            worldShiny.transform.GetChild(1).gameObject.SetActive(false);
            worldNew.transform.GetChild(1).gameObject.SetActive(false);
            rainbowAnimator.SetTrigger("Close");
            activationGO.SetActive(false);
            tryAgainCallback?.Invoke();
        }

        #endregion
    }
}
