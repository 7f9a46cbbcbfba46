/*
 * Drives a text label that counts down either to the end of the current rainbow day or to the next
 * one, and a button that opens the matching popup. At Awake it reads RainbowDayManager once, wires
 * the button and starts a coroutine with the matching time span. The coroutine then lowers its own
 * copy of that span by one second per tick and rewrites the label through the translation table,
 * never asking the manager again.
 */
using System;
using System.Collections;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.rainbowday;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gatcha
{
    public class GatchaRainbowButton : MonoBehaviour
    {
        [SerializeField] private Text text;
        [SerializeField] private Button button;

        public void Awake()
        {
            // Read once: the click handler and the coroutine both close over this value, so a
            // later change in the manager's state is not seen by this object.
            var isRainbowDay = RainbowDayManager.Instance.IsRainbowDay;
            if (isRainbowDay)
            {
                button.onClick.AddListener(() => ShowPopup(isRainbowDay));
                StartCoroutine(UpdateRainbowDayCoroutine(isRainbowDay, RainbowDayManager.Instance.TimeToRainbowEnd,
                    () =>
                    {
                    }));
            }
            else
            {
                button.onClick.AddListener(() => ShowPopup(isRainbowDay));
                StartCoroutine(UpdateRainbowDayCoroutine(isRainbowDay, RainbowDayManager.Instance.TimeToRainbowDay,
                    () =>
                    {
                    }));
            }
        }

        private void ShowPopup(bool isRainbowDay)
        {
            if (isRainbowDay)
            {
                UIManager.Instance.RainbowDayPopup.DisplayRainbowPopup(true);
            }
            else
            {
                UIManager.Instance.RainbowDayPopup.DisplayRainbowPopupSoon();
            }
        }

        /// <summary>
        /// timeToEnd receives the rainbow-day flag from Awake, so true counts down to the end and
        /// false to the next rainbow day.
        /// </summary>
        IEnumerator UpdateRainbowDayCoroutine(bool timeToEnd, TimeSpan timeLeft, Action callback)
        {
            // The loop ends once the countdown has shown zero, calling the callback; else it stops
            // only by the yield break above or when this object is disabled or destroyed.
            while (true)
            {
                string key;
                if (timeToEnd)
                {
                    key = "TIME TO RAINBOW END";
                }
                else
                {
                    if (timeLeft.Days > 0)
                    {
                        key = "DAYS TO NEXT RAINBOW";
                    }
                    else
                    {
                        key = "TIME TO NEXT RAINBOW";
                    }

                    // Only while waiting: a gap over 100 days hides the label and stops updating
                    // instead of showing a day count.
                    if (timeLeft.Days > 100)
                    {
                        text.enabled = false;
                        yield break;
                    }
                }

                // A whole-day remainder is shown rounded up, e.g. 2 days 5 hours displays "3" and
                // 2 days exactly "2"; under one day it switches to hh:mm:ss.
                if (timeLeft.Days > 0)
                {
                    text.text = DataManager.Instance.Translation.GetTranslation(key,
                        Math.Ceiling(timeLeft.TotalDays).ToString()
                    );
                }
                else
                {
                    text.text = DataManager.Instance.Translation.GetTranslation(key,
                        timeLeft.Hours.ToString("d2") + ":" +
                        timeLeft.Minutes.ToString("d2") + ":" +
                        timeLeft.Seconds.ToString("d2")
                    );
                }

                if (timeLeft <= TimeSpan.Zero)
                {
                    callback();
                    yield break;
                }

                yield return new WaitForSeconds(1);
                // A fixed second is taken off after each one-second wait, so the count follows the
                // coroutine's ticks rather than the clock.
                timeLeft = timeLeft.Subtract(new TimeSpan(0, 0, 1));
            }
        }
    }
}
