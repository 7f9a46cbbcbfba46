/*
 * Shows the win screen with a gold or fluffy prize. Three Show overloads handle spin prizes,
 * calendar rewards and plain gold amounts. Each one cancels this component's running coroutines,
 * stores the exit callback and starts a coroutine. That coroutine activates the screen, starts the
 * gain animation and gold effect after their delays, and slides the button panel in after
 * showButtonsDelay. OK and Double both run ExitCoroutine, which reports the choice to the callback
 * and then hides everything after half a second.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using DG.Tweening;

using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.calendar;

namespace telvivik.fluffyfall.reward
{
    public class WinRewardScreenController : MonoBehaviour
    {
        [SerializeField] GameObject activationGO;
        [SerializeField] GameObject goldRewardGO;
        [SerializeField] GameObject fluffyRewardGO;
        [SerializeField] Animator goldRewardAnimator;
        [SerializeField] Animator fluffyRewardAnimator;
        [SerializeField] GoldEffect goldEffect;
        [SerializeField, Range(0, 10)] float goldEffectDelay;
        [SerializeField, Range(0, 10)] float showButtonsDelay;

        [SerializeField] Button okButton;
        [SerializeField] Button doubleButton;
        [SerializeField] GameObject buttonPanel;
        /// <summary>
        /// On-screen world position recorded in Awake; the panel tweens back to it on every show.
        /// </summary>
        Vector3 buttonPanelInPos;

        Action<bool> callback;

        /// <summary>
        /// Hashed once and shared by both animators. Set on show, cleared on exit.
        /// </summary>
        private static int GAIN_IN = Animator.StringToHash("GainIn");

        public void Awake()
        {
            // The position is read before the panel is moved offscreen, so it keeps the panel's
            // placement from the layout.
            buttonPanelInPos = buttonPanel.transform.position;
            buttonPanel.transform.localPosition = new Vector3(0f, -2000f, 0f);

            okButton.onClick.AddListener(() => Quit());
            // Double passes true to the callback and OK passes false; otherwise they behave the
            // same.
            doubleButton.onClick.AddListener(() => Double());

            goldRewardGO.SetActive(false);
            fluffyRewardGO.SetActive(false);
            activationGO.SetActive(false);
        }

        /// <WinRewardScreen>
        public void Show(SpinReward reward, bool canDouble, Action<bool> callback)
        {
            Kilogger.Debug("Show reward screen " + reward);
            // Cancels delayed button and effect actions left over from a previous show, so they
            // don't fire during this one.
            StopAllCoroutines();
            this.callback = callback;
            StartCoroutine(ShowCoroutine(reward, canDouble));
            // Puts the panel back below the screen so it slides in again on every show.
            buttonPanel.transform.localPosition = new Vector3(0f, -2000f, 0f);
        }

        public void Show(RewardCalendarData.RewardValue reward, Action<bool> callback)
        {
            Kilogger.Debug("Show reward screen " + reward);
            StopAllCoroutines();
            this.callback = callback;
            StartCoroutine(ShowCoroutine(reward));
            buttonPanel.transform.localPosition = new Vector3(0f, -2000f, 0f);
        }

        public void Show(int goldAmount)
        {
            Kilogger.Debug("Show reward screen " + goldAmount);
            StopAllCoroutines();
            // Plain gold shows offer no choice, so exiting only hides the screen.
            this.callback = null;
            StartCoroutine(ShowCoroutine(goldAmount));
            buttonPanel.transform.localPosition = new Vector3(0f, -2000f, 0f);
        }

        IEnumerator ShowCoroutine(RewardCalendarData.RewardValue reward)
        {
            activationGO.SetActive(true);
            doubleButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(false);

            // Gold calendar values fall to the default case, where the value cast to int is the
            // amount shown.
            switch (reward) {
                case RewardCalendarData.RewardValue.Fluffy:
                case RewardCalendarData.RewardValue.Shiny:
                // Non-gold calendar rewards show no amount or effect, only the OK button.
                case RewardCalendarData.RewardValue.Error:
                {
                    StartCoroutine(DelayAction(() => {
                        okButton.gameObject.SetActive(true);
                        buttonPanel.transform.DOMove(buttonPanelInPos, 0.2f).SetEase(Ease.OutBack);
                    }, showButtonsDelay));
                    break;
                }
                default:
                {
                    goldRewardGO.SetActive(true);
                    goldEffect.SetAmount((int) reward);
                    // The delay timers below start only after this frame ends.
                    yield return new WaitForEndOfFrame();

                    StartCoroutine(DelayAction(() => {
                        okButton.gameObject.SetActive(true);
                        doubleButton.gameObject.SetActive(false);
                        buttonPanel.transform.DOMove(buttonPanelInPos, 0.2f).SetEase(Ease.OutBack);
                    }, showButtonsDelay));

                    StartCoroutine(DelayAction(() =>
                    {
                        goldEffect.gameObject.SetActive(true);
                        goldEffect.Launch((int) reward);
                    }, goldEffectDelay));

                    // Starts the gold gain animation; ExitCoroutine clears it.
                    goldRewardAnimator.SetBool(GAIN_IN, true);

                    break;
                }
            }
        }

        IEnumerator ShowCoroutine(int goldAmount)
        {
            activationGO.SetActive(true);
            doubleButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(false);

            goldRewardGO.SetActive(true);
            goldEffect.SetAmount(goldAmount);
            yield return new WaitForEndOfFrame();

            StartCoroutine(DelayAction(() =>
            {
                okButton.gameObject.SetActive(true);
                doubleButton.gameObject.SetActive(false);
                buttonPanel.transform.DOMove(buttonPanelInPos, 0.2f).SetEase(Ease.OutBack);
            }, showButtonsDelay));

            StartCoroutine(DelayAction(() =>
            {
                goldEffect.gameObject.SetActive(true);
                goldEffect.Launch(goldAmount);
            }, goldEffectDelay));

            goldRewardAnimator.SetBool(GAIN_IN, true);
        }

        IEnumerator ShowCoroutine(SpinReward reward, bool canDouble)
        {
            activationGO.SetActive(true);
            doubleButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(false);

            switch (reward) {
                case SpinReward.SecondGatcha: {
                    fluffyRewardGO.SetActive(true);

                    StartCoroutine(DelayAction(() =>
                    {
                        okButton.gameObject.SetActive(true);
                        doubleButton.gameObject.SetActive(false);
                        buttonPanel.transform.DOMove(buttonPanelInPos, 0.2f).SetEase(Ease.OutBack);
                    }, showButtonsDelay));
                    yield return new WaitForEndOfFrame();

                    // The fluffy prize gets its own animator and no gold effect.
                    fluffyRewardAnimator.SetBool(GAIN_IN, true);
                    break;
                }
                default: {
                    goldRewardGO.SetActive(true);
                    goldEffect.SetAmount((int) reward);
                    yield return new WaitForEndOfFrame();

                    StartCoroutine(DelayAction(() => {
                        okButton.gameObject.SetActive(true);
                        // The double button appears only for gold spin prizes, and only when the
                        // caller allowed doubling.
                        doubleButton.gameObject.SetActive(canDouble);
                        buttonPanel.transform.DOMove(buttonPanelInPos, 0.2f).SetEase(Ease.OutBack);
                    }, showButtonsDelay));

                    StartCoroutine(DelayAction(() =>
                    {
                        goldEffect.gameObject.SetActive(true);
                        goldEffect.Launch((int) reward);
                    }, goldEffectDelay));

                    goldRewardAnimator.SetBool(GAIN_IN, true);

                    break;
                }
            }
        }

        IEnumerator DelayAction(Action a, float delay)
        {
            // WaitForSeconds uses scaled time, so a changed Time.timeScale stretches these delays.
            yield return new WaitForSeconds(delay);
            a();
        }

        void Double()
        {
            StartCoroutine(ExitCoroutine(true));
        }

        void Quit()
        {
            StartCoroutine(ExitCoroutine(false));
        }

        /// <Exit>
        IEnumerator ExitCoroutine(bool doubleReward)
        {
            // The callback runs before the screen hides, so its work overlaps the half-second
            // exit.
            if (callback != null) {
                callback(doubleReward);
            }

            goldEffect.gameObject.SetActive(false);
            // Hiding the buttons right away prevents a second click from starting another exit.
            okButton.gameObject.SetActive(false);
            doubleButton.gameObject.SetActive(false);
            // Both animators are reset whichever prize was shown.
            fluffyRewardAnimator.SetBool(GAIN_IN, false);
            goldRewardAnimator.SetBool(GAIN_IN, false);

            // Gives the exit animation half a second before the screen's objects are deactivated.
            yield return new WaitForSeconds(0.5f);

            fluffyRewardGO.SetActive(false);
            goldRewardGO.SetActive(false);
            activationGO.SetActive(false);
        }
    }
}
