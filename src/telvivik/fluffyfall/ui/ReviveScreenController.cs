/*
 * Offers the player a revive with a countdown. Setting a ReviveScreenVM model fills the score
 * texts and shows the screen. After beforeTimerDelay, a radial image drains over timerDuration,
 * and reaching empty counts as declining. The revive button reports true; the pass button, Escape
 * and timeout report false. Each answer goes through the model's callback, which is cleared after
 * its first call, so only one answer is sent per model. Hide kills the timer tweens and
 * coroutines.
 */
using System;
using System.Collections;
using DG.Tweening;
using quarefen.core;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// The callback gets true for revive and false for pass or timeout. Both scores are shown
    /// rounded to whole numbers.
    /// </summary>
    public class ReviveScreenVM : Model
    {
        public Action<bool> callback;
        public float score;
        public float bestScore;
    }

    public class ReviveScreenController : ModelBehaviour<ReviveScreenVM>
    {
        /// <summary>
        /// Awake overwrites this field, so the controller that woke most recently is the one
        /// returned. The getter searches the scene only when the field is null.
        /// </summary>
        private static ReviveScreenController instance;
        [Header("Activate")] [SerializeField] private GameObject activation;

        [Header("Display")] [SerializeField] private Text bestScoreText;

        [SerializeField] private Text scoreText;
        [SerializeField] private Image timerImage;

        [Header("Button")] [SerializeField] private Button reviveButton;

        [SerializeField] private Button tapToPassButton;

        [Header("Settings")] [SerializeField] private float beforeTimerDelay;

        [SerializeField] private float timerDuration;

        public static ReviveScreenController Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ReviveScreenController>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
            activation.SetActive(false);
            reviveButton.onClick.AddListener(OnReviveClick);
            tapToPassButton.onClick.AddListener(OnPassClick);
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();
            // The "f0" format rounds to no decimals, so a score of 12.6 shows as "13".
            bestScoreText.text = Model.bestScore.ToString("f0");
            scoreText.text = Model.score.ToString("f0");
            Show();
        }

        private void Show()
        {
            activation.SetActive(true);
            Timer();
            // Escape is polled every frame by this coroutine. StopAllCoroutines in Hide ends it.
            StartCoroutine(WaitForBackButtonCoroutine());
        }

        private void Hide()
        {
            // Kills the tweens whose target is this component, and the fill tween on timerImage,
            // so an earlier offer's timeout cannot close a later offer.
            DOTween.Kill(this);
            DOTween.Kill(timerImage);
            StopAllCoroutines();
            activation.SetActive(false);
        }

        public void Timer()
        {
            // Refilled each time, so a repeated offer starts from full.
            timerImage.fillAmount = 1f;

            this.DelayInvokeUnscaled(() =>
            {
                // SetUpdate(true) runs the drain on unscaled time, so it still counts down while
                // Time.timeScale is 0.
                timerImage.DOFillAmount(0f, timerDuration)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        Hide();
                        // Whichever of timeout, pass or revive fires first answers. The others
                        // then find the callback null and send nothing.
                        if (Model.callback != null)
                        {
                            Model.callback(false);
                            Model.callback = null;
                        }
                    });
            }, beforeTimerDelay);
        }

        private IEnumerator WaitForBackButtonCoroutine()
        {
            while (true)
            {
                yield return null;
                // A single Escape calls OnPassClick, whose Hide stops this coroutine.
                if (Input.GetKeyUp(KeyCode.Escape)) OnPassClick();
            }
        }

        public void OnPassClick()
        {
            Hide();
            if (Model.callback != null)
            {
                Model.callback(false);
                Model.callback = null;
            }
        }

        private void OnReviveClick()
        {
            Hide();
            if (Model.callback != null)
            {
                Model.callback(true);
                Model.callback = null;
            }
        }
    }
}
