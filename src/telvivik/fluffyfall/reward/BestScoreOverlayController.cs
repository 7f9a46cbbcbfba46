/*
 * Shows a best-score overlay. Show turns on the root object, writes the score and sets the
 * animator's GainIn flag. After showButtonsDelay it reveals the OK button and slides the button
 * panel up from off-screen with an overshoot ease. Pressing OK calls the stored callback at once,
 * then hides the button, clears GainIn and turns the root off half a second later.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.reward
{
    public class BestScoreOverlayController : MonoBehaviour
    {
        private static int GAIN_IN = Animator.StringToHash("GainIn");

        [SerializeField] private GameObject activationGO;
        [SerializeField] private Animator screenAnimator;
        [SerializeField] [Range(0, 10)] private float showButtonsDelay;
        [SerializeField] private Button okButton;
        [SerializeField] private Button shareButton;
        [SerializeField] private Text scoreText;

        private Action callback;

        [SerializeField] GameObject buttonPanel;
        /// <summary>
        /// The panel's world position, captured in Awake before it is moved off-screen. It is the
        /// target of the slide-in tween.
        /// </summary>
        private Vector3 buttonPanelInPos;

        //  REGION MONOBEHAVIOUR

        public void Awake()
        {
            buttonPanelInPos = buttonPanel.transform.position;
            this.buttonPanel.transform.localPosition = new Vector3(0, -1500f, 0);

            okButton.onClick.AddListener(() => { Quit(); });

            activationGO.SetActive(false);
        }

        public void Show(int score, Action callback)
        {
            // Resets the panel below the screen on every Show, so the slide replays from the same
            // start point.
            this.buttonPanel.transform.localPosition = new Vector3(0, -1500f, 0);
            this.callback = callback;
            // Stops an earlier pending button reveal. It also stops a running exit, so that exit
            // cannot deactivate the overlay that has just reopened.
            StopAllCoroutines();
            activationGO.SetActive(true);
            scoreText.text = score.ToString();
            okButton.gameObject.SetActive(false);

            StartCoroutine(DelayAction(() =>
            {
                okButton.gameObject.SetActive(true);

                this.buttonPanel.transform
                    .DOMove(buttonPanelInPos, 0.2f, false)
                    .SetEase(Ease.OutBack);
            }, showButtonsDelay));

            screenAnimator.SetBool(GAIN_IN, true);
        }

        private IEnumerator DelayAction(Action a, float delay)
        {
            yield return new WaitForSeconds(delay);
            a();
        }

        private void Quit()
        {
            StartCoroutine(ExitCoroutine(false));
        }

        private IEnumerator ExitCoroutine(bool doubleReward)
        {
            // The callback runs before the exit animation, so the caller continues while the
            // overlay is still fading out.
            callback();
            okButton.gameObject.SetActive(false);
            screenAnimator.SetBool(GAIN_IN, false);
            yield return new WaitForSeconds(.5f);
            activationGO.SetActive(false);
        }
    }
}
