/*
 * Runs the in-game HUD: score, best score and gold display, the hint panel, and a pause menu whose
 * resume goes through a countdown. Start seeds the score text from the save service, wires the
 * four buttons and subscribes to application pause, then shows the score. The pause button's
 * listener is swapped between DoPause and DoUnpause, so one button toggles. Escape and application
 * pause act only while canPause is set, which only DisableHint sets and which EnableHint and
 * DoRestart clear. Resuming waits 1.5 s of real time in a coroutine that DoPause stops if the
 * player pauses again.
 */
namespace telvivik.fluffyfall.ui {
    using UnityEngine;
    using System.Collections;
    using UnityEngine.UI;
    using DG.Tweening;
    using telvivik.fluffyfall.challenges.ui;
using telvivik.fluffyfall.effects;

    public class GameMenuController : HideableUI {
        /// <summary>
        /// Parameter names are hashed once so every SetTrigger and SetBool call passes an int
        /// instead of looking up a string.
        /// </summary>
        private static int SHOW_SCORE = Animator.StringToHash("ShowScore");

        private static int TOGGLE_SHOW_BEST_SCORE = Animator.StringToHash("ShowBestScore");
        private static int TOGGLE_SHOW_END_SCORE = Animator.StringToHash("ShowEndScore");
        private static int SHOW_END_SCORE = Animator.StringToHash("EndScore");
        private static int HIDE_MENU = Animator.StringToHash("CloseMenu");
        private static int SHOW_GOLD = Animator.StringToHash("ShowGold");
        private static int SHOW_TUTORIAL = Animator.StringToHash("ENTER_TUTORIAL");
        private static int HIDE_TUTORIAL = Animator.StringToHash("EXIT_TUTORIAL");
        private static int PAUSE_COUNTDOWN = Animator.StringToHash("START_COUNTDOWN");
        private static int RESET_COUNTDOWN = Animator.StringToHash("RESET_COUNTDOWN");
        private static int HIDE_PAUSE = Animator.StringToHash("HidePauseButton");
        private static int BACK_MENU = Animator.StringToHash("BackToMenu");
        private static int IS_CHALLENGE = Animator.StringToHash("IsChallenge");

        [Header("Animators")]
        [SerializeField]
        private Animator gameMenuAnimator;
        [SerializeField]
        private Animator pauseCountDownAnimator;
        [Header("Panels")]
        [SerializeField]
        private ScoreText scoreText;
        [SerializeField]
        private GameObject hintPanel;
        [SerializeField]
        private MissionStartGameUI missionUI;
        [SerializeField]
        private PauseScreenController pausePanel;
        [SerializeField]
        private BestScorePanelManager bestScoreBanner;
        [SerializeField]
        private ChallengeGameplayHUD challengeHUD;
        [Header("Buttons")]
        [SerializeField]
        Button pauseButton;
        [SerializeField]
        Button unpauseButton;
        [SerializeField]
        Button restartButton;
        [SerializeField]
        Button quitButton;
        [Header("Effects")]
        [SerializeField]
        private ScoreFlammesManager fireManager;
        [SerializeField]
        private IceEffectManager iceManager;
        [SerializeField]
        private ScreenEffectManager sem;
        [SerializeField]
        private WaterEffect waterEffect;
        /// <summary>
        /// Seconds between single-gold steps in AddGolds; with 0.1 and 10 golds, the tenth gold
        /// shows about 0.9 s after the first.
        /// </summary>
        [SerializeField]
        [Range(0,1)]
        private float addGoldAnimationTime;
        
        /// <summary>
        /// True while the pause panel is open; Escape reads it to choose between unpausing and
        /// pausing.
        /// </summary>
        private bool isPaused = false;
        /// <summary>
        /// Gates Escape and application-pause pausing; stays false until the hint panel is
        /// dismissed through DisableHint.
        /// </summary>
        private bool canPause = false;
        /// <summary>
        /// Handle to the running resume countdown, kept so DoPause can stop it before it unpauses
        /// the game.
        /// </summary>
        private Coroutine pauseExitCountDown;


        /// <summary>
        /// Keeps the tutorial enter and exit triggers from firing twice in a row when EnableHint or
        /// DisableHint is called repeatedly.
        /// </summary>
        private bool hintEnabled = false;

        /// <summary>
        /// Read-only access for other code to the serialized panels and effect managers below.
        /// </summary>
        public MissionStartGameUI MissionUI
        {
            get { return missionUI; }
        }

        public ChallengeGameplayHUD ChallengeHUD
        {
            get { return challengeHUD; }
        }

        public ScoreFlammesManager FireManager
        {
            get { return fireManager; }
        }

        public IceEffectManager IceManager
        {
            get { return iceManager; }
        }

        public ScreenEffectManager ScreenEffectManager
        {
            get { return sem; }
        }

        public WaterEffect WaterEffect
        {
            get { return waterEffect; }
        }

        void Start()
        {
            scoreText.Score = 0;

            gameMenuAnimator.gameObject.SetActive(true);
            pausePanel.gameObject.SetActive(true);

            // The pause button starts as a pause toggle; DoPause and DoUnpause later replace its
            // listener.
            pauseButton.onClick.AddListener (() => DoPause());
            unpauseButton.onClick.AddListener (() => DoUnpause());
            restartButton.onClick.AddListener (() => DoRestart());
            quitButton.onClick.AddListener (() => DoQuit());

            telvivik.fluffyfall.services.save.SaveService savesvc = quarefen.core.Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
            
            scoreText.BestScore = savesvc.Save.BestScore;

            scoreText.Gold = savesvc.Save.Gold;
            // The extra-gold and gold-multiplier indicators follow attributes of the saved skin.
            scoreText.DisplayMoreGold(savesvc.Save.Skin.HasAttribute(skins.Attribute.goldProbaUp));
            scoreText.DisplayGoldMultipler(savesvc.Save.HasSkinAttribute(skins.Attribute.goldValueUp));
            // Removed again in OnDestroy so the handler never calls into a destroyed controller.
            telvivik.fluffyfall.game.ApplicationCloseHandler.Instance.OnPause += OnTriggerApplicationPause;
            
            DoShow();
        }

        void OnDestroy()
        {
            // At teardown the handler may be destroyed first; Unity's bool conversion then reads
            // false and unsubscribing is skipped.
            if (game.ApplicationCloseHandler.Instance)
            {
                game.ApplicationCloseHandler.Instance.OnPause -= OnTriggerApplicationPause;
            }
        }

        /// <summary>
        /// The parameter shadows the field. Only going into the background pauses; coming back
        /// (false) leaves the game paused for the player to resume.
        /// </summary>
        void OnTriggerApplicationPause(bool isPaused)
        {
            if(isPaused && canPause)
            {
                DoPause();
            }
        }

        void DoPause() {
            // Outside a running game there is nothing to pause, so the call does nothing.
            if (game.GameManager.Instance == null || !game.GameManager.Instance.Ingame)
                return;

            isPaused = true;
            // Stops a running unpause countdown so the game is not unpaused by it while the pause
            // panel is open. The gold count-up and the delayed text change go on.
            if (pauseExitCountDown != null) {
                StopCoroutine (pauseExitCountDown);
            }
            // Resets the countdown animation so a half-played countdown does not stay on screen
            // behind the pause panel.
            this.pauseCountDownAnimator.SetTrigger (RESET_COUNTDOWN);
            hintPanel.gameObject.SetActive (false);
            pausePanel.Show ();
            game.GameManager.Instance.Pause ();

            pauseButton.onClick.RemoveAllListeners ();
            pauseButton.onClick.AddListener (() => DoUnpause ());
        }

        /// <summary>
        /// The panel hides at once but the game stays paused until the countdown ends; isPaused is
        /// already false, so Escape during the countdown pauses again.
        /// </summary>
        void DoUnpause() {
            isPaused = false;
            pausePanel.Hide ();

            pauseExitCountDown = StartCoroutine (PauseExitCountDown ());

            pauseButton.onClick.RemoveAllListeners ();
            pauseButton.onClick.AddListener (() => DoPause ());
        }

        /// <summary>
        /// Realtime waiting is unaffected by Time.timeScale, so the 1.5 s elapse whatever the pause
        /// does to game time.
        /// </summary>
        IEnumerator PauseExitCountDown() {
            
            this.pauseCountDownAnimator.SetTrigger (PAUSE_COUNTDOWN);

            yield return new WaitForSecondsRealtime (1.5f);
            game.GameManager.Instance.UnPause ();

        }

        /// <summary>
        /// Restarts straight away, skipping the countdown; canPause is cleared so pausing waits for
        /// the next DisableHint.
        /// </summary>
        void DoRestart() {
            canPause = false;
            isPaused = false;
            pausePanel.Hide ();

            pauseButton.onClick.RemoveAllListeners ();
            pauseButton.onClick.AddListener (() => DoPause ());

            game.GameManager.Instance.UnPause ();
            game.GameManager.Instance.RestartGame ();
        }

        /// <summary>
        /// Unpauses without the countdown before quitting; canPause is left as it was.
        /// </summary>
        void DoQuit() {
            isPaused = false;
            pausePanel.Hide ();

            pauseButton.onClick.RemoveAllListeners ();
            pauseButton.onClick.AddListener (() => DoPause ());

            game.GameManager.Instance.UnPause ();
            game.GameManager.Instance.QuitGame ();
        }

    
        void Update()
        {
            if(Input.GetKeyUp(KeyCode.Escape)) {

                // Escape is ignored outside a running game, paused or not.
                if (!game.GameManager.Instance.Ingame) {
                    return;
                }

                if (isPaused)
                {
                    DoUnpause();
                }
                else if (canPause)
                {
                    DoPause();
                }
            }
        }

        /// <summary>
        /// Both overrides do nothing when no menu animator is assigned.
        /// </summary>
        protected override void DoShow()
        {
            if(gameMenuAnimator) {
                ShowScore();
            }
        }

        protected override void DoHide()
        {
            if(gameMenuAnimator) {
                DisableHint();
            }
        }

        /// <summary>
        /// Shows the hint panel, blocks pausing, and swaps the end-score display for the best
        /// score.
        /// </summary>
        public void EnableHint()
        {
            canPause = false;
            hintPanel.gameObject.SetActive(true);
            Animator animator = hintPanel.GetComponentInChildren<Animator>();
            if(!hintEnabled) {
                animator.SetTrigger(SHOW_TUTORIAL);
                hintEnabled = true;
            }
            HideEndScore();
            ShowBestScore();
        }

        /// <summary>
        /// Allows pausing again and plays the exit animation, but leaves the hint panel's
        /// GameObject active; DoPause is what deactivates it.
        /// </summary>
        public void DisableHint()
        {
            canPause = true;
            Animator animator = hintPanel.GetComponentInChildren<Animator>();
            if(hintEnabled) {
                hintEnabled = false;
                animator.SetTrigger(HIDE_TUTORIAL);
            }
            HideBestScore();
        }

        public void UpdateScore(float currentScore)
        {
            // The cast truncates toward zero, so 12.9 shows as 12.
            scoreText.Score = (int)currentScore;
        }


        public void SetScoreHiddenFTUE()
        {
            StartCoroutine(SetScoreHiddenFTUEtimer());
        }

        IEnumerator SetScoreHiddenFTUEtimer()
        {
            // Scaled time, so with Time.timeScale at zero the texts never turn black.
            yield return new WaitForSeconds(1f);
            this.scoreText.BlackTexts();
        }



        public void SetScoreShown()
        {
            this.scoreText.WhiteTexts();
        }
        
        public void ShowScore()
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetTrigger(SHOW_SCORE);
            }
        }

        public void ShowEndScore()
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetBool(TOGGLE_SHOW_END_SCORE, true);
            }
        }

        public void HideEndScore()
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetBool(TOGGLE_SHOW_END_SCORE, false);
            }
        }
 
        public void ShowBestScore()
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetBool(TOGGLE_SHOW_BEST_SCORE, true);
            }
        }

        public void HideBestScore()
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetBool(TOGGLE_SHOW_BEST_SCORE, false);
            }
        }

        public void SetIsChallenge(bool isChallenge)
        {
            if(gameMenuAnimator) {
                gameMenuAnimator.SetBool(IS_CHALLENGE, isChallenge);
            }
        }

        public void AddGolds(int golds)
        {
            // Gold is added one unit per step; zero or a negative count adds nothing.
            StartCoroutine(AddGoldsCoroutine(golds));
        }

        IEnumerator AddGoldsCoroutine(int golds)
        {
            for(int i = 0; i < golds; i++)
            {
                AddOneGold();
                // Also scaled time, so a pause that freezes time suspends the count-up.
                yield return new WaitForSeconds(addGoldAnimationTime);
            }
        }

        public void AddOneGold()
        {
            scoreText.Gold += 1;
        }

        public void RemoveOneGold()
        {
            scoreText.Gold -= 1;
        }

        public void ShowGold()
        {
            gameMenuAnimator.SetTrigger(SHOW_GOLD);
        }

        public void DisplayBestScoreBanner(int score)
        {
            bestScoreBanner.TriggerBanner();
        }

        public void HidePauseButton()
        {
            // Shrinks to zero in 0.1 s; ShowPauseButton grows it back to full scale.
            pauseButton.transform.DOScale(0, 0.1f);
        }

        public void ShowPauseButton()
        {
            // The elastic ease overshoots full size briefly before settling.
            pauseButton.transform.DOScale(1, 0.2f).SetEase(Ease.OutElastic);
        }
        
    }
}
