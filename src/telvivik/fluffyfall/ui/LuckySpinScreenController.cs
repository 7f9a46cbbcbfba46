/*
 * Runs the lucky spin screen. Show activates the screen, resets the wheel and binds the spin
 * button to the given callbacks. Pressing the button disables it and runs the wheel's Spin
 * coroutine. When the wheel reports its prize, the screen waits timeBeforeReward, invokes the
 * callback, and closes after hideDelay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using telvivik.fluffyfall.luckyspin;

namespace telvivik.fluffyfall.ui
{
    public class LuckySpinScreenController : MonoBehaviour
    {
        [SerializeField] GameObject activationGO;
        [SerializeField] LuckySpinManager luckySpin;
        [SerializeField] Button spinButton;
        [SerializeField] Animator menuAnimator;
        [SerializeField, Range(0, 10)] float timeBeforeReward;
        [SerializeField, Range(0, 10)] float hideDelay;

        private static int LUCKY_SPIN_IN = Animator.StringToHash("LuckSpinIn");

        void Awake()
        {
            spinButton.interactable = false;
            activationGO.SetActive(false);
        }

        public void Show(Action<SpinReward> callback, Action<SpinReward> onPrizeSet, bool tweakedFTUE = false)
        {
            activationGO.SetActive(true);
            spinButton.interactable = true;
            luckySpin.Reset();
            menuAnimator.SetBool(LUCKY_SPIN_IN, true);
            // Clearing the listeners first stops repeated Show calls from stacking old callbacks,
            // which would spin once per stored listener.
            spinButton.onClick.RemoveAllListeners();
            spinButton.onClick.AddListener(() => Spin(callback, onPrizeSet, tweakedFTUE));
        }

        void Spin(Action<SpinReward> callback, Action<SpinReward> onPrizeSet, bool tweakedFTUE)
        {
            // Allows one spin per Show, since only Show re-enables the button.
            spinButton.interactable = false;
            StartCoroutine(luckySpin.Spin((SpinReward spinReward) => {
                StartCoroutine(WaitAndShowReward(() => {
                    callback(spinReward);
                }));
            }, onPrizeSet, tweakedFTUE));
        }

        System.Collections.IEnumerator WaitAndShowReward(Action callback) {
            yield return new WaitForSeconds(timeBeforeReward);
            // The callback fires while the spin screen is still visible; the screen closes
            // hideDelay seconds later.
            callback();
            yield return new WaitForSeconds(hideDelay);
            menuAnimator.SetBool(LUCKY_SPIN_IN, false);
            activationGO.SetActive(false);
        }
    }
}
