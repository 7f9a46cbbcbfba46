/*
 * Sets up the gacha button's look each time Show is called, reading the rainbow-day state and
 * whether the save can pay the gacha cost. On a rainbow day it gets the rainbow material and
 * colors, a star and a countdown to the day's end. Otherwise an affordable cost gives the normal
 * colors, the new badge and an endlessly repeating shake, while an unaffordable one greys out,
 * keeps normal colors or hides the button, depending on two flags. Each Show kills the previous
 * shake, and on a rainbow day restarts the countdown.
 */
namespace telvivik.fluffyfall.ui {
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using telvivik.fluffyfall.gatcha;
    using telvivik.fluffyfall.rainbowday;
    using telvivik.fluffyfall.services.save;
    using DG.Tweening;
    
    public class GatchaButton : MonoBehaviour {
        [SerializeField]
        private Image gatchaButtonImage;
        [SerializeField]
        private Image gatchaButtonImageSecondary;
        /// <summary>
        /// Shadow on the icon; its effect color follows the button's state.
        /// </summary>
        [SerializeField]
        private Shadow gatchaButtonIcone;
        [SerializeField]
        private Color gatchaButtonColor;
        [SerializeField]
        private Color gatchaButtonColorSecondary;
        [SerializeField]
        private Color gatchaButtonColorNoBudget;
        [SerializeField]
        private Color gatchaButtonColorNoBudgetSecondary;
        [SerializeField]
        private Color gatchaButtonColorRainbow;
        [SerializeField]
        private Color gatchaButtonColorRainbowSecondary;
        [SerializeField]
        private Color gatchaButtonIconeColorRainbow;
        [SerializeField]
        private Material GatchaButtonMaterialRainbow;
        /// <summary>
        /// Takes precedence over greyOutWhenCantAfford: when both are set the button hides rather
        /// than greys.
        /// </summary>
        [SerializeField]
        private bool hideWhenCantAfford;
        [SerializeField]
        private bool greyOutWhenCantAfford;
        [SerializeField]
        private Text timeText;
        [SerializeField]
        private GameObject star;
        [SerializeField]
        private GameObject newgatcha;

        /// <summary>
        /// Finds the first Button on this object or its children on first use and caches it.
        /// </summary>
        public Button Button
        {
            get 
            {
                if(button == null)
                {
                    button = GetComponentInChildren<Button>();
                }

                return button;
            }
        }

        private Button button;

        public void Show()
        {
            SaveService saveService = quarefen.core.Services.GetService<SaveService> ();
            bool isRainbow = RainbowDayManager.Instance.IsRainbowDay;
            // Shown again on each call; only the path that cannot afford with hideWhenCantAfford
            // set hides it below.
            this.gameObject.SetActive(true);
            // Any running shake is killed first so repeated Show calls never stack shakes on the
            // same transform, and a button that can no longer afford or turns rainbow stops shaking.
            DOTween.Kill(gatchaButtonImageSecondary.transform);

            if (timeText)
            {
                // The time text and star show only on a rainbow day, and hide again on a later
                // normal-day Show.
                timeText.gameObject.SetActive(isRainbow);
            }

            if (star)
            {
                star.gameObject.SetActive(isRainbow);
            }

            if (isRainbow)
            {
                newgatcha.gameObject.SetActive(false);
                // The countdown shows hh:mm:ss; Hours ignores whole days, so 1 day 2 h shows as
                // 02:00:00. A countdown from an earlier show is stopped first, and none runs
                // without a time text.
                StopAllCoroutines();
                if (timeText)
                {
                    StartCoroutine(UpdateRainbowDayCoroutine(RainbowDayManager.Instance.TimeToRainbowEnd, ()=> {}));
                }
                // Both images share the rainbow material; the normal path clears it back to the
                // default UI material.
                gatchaButtonImage.material = GatchaButtonMaterialRainbow;
                gatchaButtonImageSecondary.material = GatchaButtonMaterialRainbow;
                gatchaButtonImage.color = gatchaButtonColorRainbow;
                gatchaButtonImageSecondary.color = gatchaButtonColorRainbowSecondary;

                if (gatchaButtonIcone != null)
                {
                    gatchaButtonIcone.effectColor = gatchaButtonIconeColorRainbow;
                }
            }
            else
            {
                gatchaButtonImage.material = null;
                gatchaButtonImageSecondary.material = null;
                // The new badge appears exactly when the cost can be paid.
                newgatcha.gameObject.SetActive(saveService.Save.CanSpend(GatchaManager.GATCHA_COST));
                if (saveService.Save.CanSpend(GatchaManager.GATCHA_COST))
                { // Si on a suffisament de budget
                    // Starts the repeating shake; the earlier Kill in Show is what stops it.
                    Shake();
                    gatchaButtonImage.color = gatchaButtonColor;
                    gatchaButtonImageSecondary.color = gatchaButtonColorSecondary;

                    if (gatchaButtonIcone != null)
                    {
                        gatchaButtonIcone.effectColor = gatchaButtonColorSecondary;
                    }
                }
                else if (!hideWhenCantAfford)
                { // Si on en a pas suffisament
                    if (greyOutWhenCantAfford)
                    {
                        gatchaButtonImage.color = gatchaButtonColorNoBudget;
                        gatchaButtonImageSecondary.color = gatchaButtonColorNoBudgetSecondary;

                        if (gatchaButtonIcone != null)
                        {
                            gatchaButtonIcone.effectColor = gatchaButtonColorNoBudgetSecondary;
                        }
                    }
                    else
                    {
                        gatchaButtonImage.color = gatchaButtonColor;
                        gatchaButtonImageSecondary.color = gatchaButtonColorSecondary;

                        if (gatchaButtonIcone != null)
                        {
                            gatchaButtonIcone.effectColor = gatchaButtonColorSecondary;
                        }
                    }
                }
                else
                {
                    // With hideWhenCantAfford set, the whole button is disabled when the cost
                    // cannot be paid, until a later Show takes the rainbow or affordable path.
                    this.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Counts down whole seconds in scaled time; from 2.5 s it shows 02, 01, then 00 seconds
        /// and stops once the remainder drops below zero, leaving 00:00:00.
        /// </summary>
        IEnumerator UpdateRainbowDayCoroutine(TimeSpan timeLeft, Action callback)
        {
            while(timeLeft > TimeSpan.Zero)
            {
                timeText.text =  timeLeft.Hours.ToString("d2") + ":" + timeLeft.Minutes.ToString("d2") + ":" + timeLeft.Seconds.ToString("d2");
                yield return new WaitForSeconds(1f);
                timeLeft = timeLeft.Subtract(new TimeSpan(0, 0, 1));
            }
        }

        void Shake()
        {
            // Shakes 0.5 s horizontally with strength 30, 100 vibrato, 90 randomness and fade-out
            // after a 1 s delay, then calls itself again, repeating every 1.5 s until the tweens
            // on this transform are killed.
            gatchaButtonImageSecondary.transform.DOShakePosition(0.5f, Vector3.right * 30, 100, 90, false, true).SetDelay(1f).OnComplete(() => Shake());
        }
    }
}
