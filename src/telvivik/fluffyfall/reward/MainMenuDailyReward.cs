/*
 * Drives the main menu's daily reward panel, showing the available or unavailable visuals
 * depending on the reward's state when the panel is enabled. Pressing the button uses the reward,
 * writes the reward's save data, and opens the lucky spin. The spin reports its prize through two
 * callbacks. OnSpinRewardSet adds gold and saves the game. OnLuckySpinComplete shows the win
 * screen, which can double the prize through a rewarded ad or open a free gatcha. Analytics events
 * record each outcome.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using quarefen.core;
using quarefen.services.analytics;
using quarefen.talvetia.commons;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.reward
{
    public class MainMenuDailyReward : MonoBehaviour
    {
        /// <summary>
        /// Name used to look up the daily reward's data in RewardsManager.
        /// </summary>
        public static string DAILY_REWARD = "DAILY";

        Reward reward;
        [SerializeField] GameObject rewardAvailableGO;
        [SerializeField] GameObject rewardUnavailableGO;
        [SerializeField] Text remainingTimeText;
        [SerializeField] Button useRewardButton;

        /// <Init>
        public void Awake()
        {
            GetComponent<Canvas>().worldCamera = UIManager.Instance.UICamera.MainCamera;
            // Awake runs before OnEnable, so the reward is loaded before OnEnable reads
            // IsAvailable.
            reward = RewardsManager.Instance.GetReward(DAILY_REWARD);
            useRewardButton.onClick.AddListener(() => UseReward());
        }

        void OnEnable()
        {
            // Availability is checked only when the panel is enabled, so the visuals do not change
            // if the timer runs out while the panel stays open.
            if (reward.IsAvailable) {
                SetRewardAvailable();
            } else {
                SetRewardUnavailable();
            }
        }

        /// <Reward>
        void UseReward()
        {
            // Blocks a second press. Only SetRewardAvailable turns the button back on, on a later
            // enable.
            useRewardButton.interactable = false;

            // Use advances the reward only if it is available, but the save below is written
            // either way.
            reward.Use();
            SaveService saveService = Services.GetService<SaveService>();
            saveService.Save.SetRewardSave(reward.Save);

            // False is the tweakedFTUE flag; both handlers receive the same prize.
            UIManager.Instance.LuckySpin.Show(OnLuckySpinComplete, OnSpinRewardSet, false);
        }

        void OnSpinRewardSet(SpinReward spinRward)
        {
            // The gatcha prize grants no gold and skips the save.
            if (spinRward == SpinReward.SecondGatcha) {
                return;
            }

            var saveService = Services.GetService<SaveService>();
            // The prize's numeric enum value is added as gold, so each prize's value is its gold
            // amount.
            saveService.Save.AddGold((int) spinRward);
            saveService.SaveGame(success =>
            {
                Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
            }, true);
        }

        // Shows the prize and offers its double, as the end screen's spin does.
        void OnLuckySpinComplete(SpinReward spinRward)
        {
            var analytics = Services.GetService<AnalyticsService>();
            bool adAvailable = AdsManager.Instance.IsAdAvailable(AdsVideoEnum.lucky_wheel_double_reward);
            // Stays null when no ad can be shown; the decline branch checks for this.
            var pointcutEvent = adAvailable ? new PointcutEvent() { pointcut = AdsVideoEnum.lucky_wheel_double_reward.ToString() } : null;

            // Passing adAvailable as canDouble ties the double option to ad availability.
            UIManager.Instance.WinReward.Show(spinRward, adAvailable, (doubleReward) =>
            {
                if (spinRward == SpinReward.SecondGatcha)
                {
                    analytics.SendEvent(new SpinEvent() { doubled = false, goldWon = 0, rewardType = "Gatcha" });
                    ApplicationManager.Instance.OpenFreeGatcha();
                }
                else if (doubleReward)
                {
                    AdsManager.Instance.ShowRewardedAd((success) =>
                    {
                        // Records the doubled total on success. For example, a prize worth 50 is
                        // logged as 100, or as 50 if the ad failed.
                        analytics.SendEvent(new SpinEvent() { doubled = success, goldWon = (int)spinRward * (success ? 2 : 1), rewardType = "Gold" });
                        pointcutEvent.triggered = true;
                        pointcutEvent.skipped = !success;
                        analytics.SendEvent(pointcutEvent);
                        // OnSpinRewardSet already added the prize once.
                        if (success)
                        {
                            // Calling this a second time adds the same amount again and saves, so
                            // a successful ad yields twice the prize in total.
                            OnSpinRewardSet(spinRward);
                        }
                        // Refreshes the menu's gold display, whether or not the ad succeeded.
                        FindObjectOfType<GoldMainMenuManager>().UpdateGold();
                    }, AdsVideoEnum.lucky_wheel_double_reward);
                }
                else
                {
                    // An ad was offered but declined, so the pointcut is sent untriggered.
                    if (pointcutEvent != null)
                    {
                        analytics.SendEvent(pointcutEvent);
                    }
                    analytics.SendEvent(new SpinEvent() { doubled = false, goldWon = (int)spinRward, rewardType = "Gold" });
                    FindObjectOfType<GoldMainMenuManager>().UpdateGold();
                }
            });
        }

        /// <UI>
        void SetRewardAvailable()
        {
            // Re-enables the button that UseReward disabled.
            useRewardButton.interactable = true;
            rewardAvailableGO.SetActive(true);
            rewardUnavailableGO.SetActive(false);
        }

        void SetRewardUnavailable()
        {
            rewardAvailableGO.SetActive(false);
            rewardUnavailableGO.SetActive(true);

            // Stops any coroutine running on this component.
            StopAllCoroutines();
        }

        public void OnDisable()
        {
            StopAllCoroutines();
        }
    }
}
