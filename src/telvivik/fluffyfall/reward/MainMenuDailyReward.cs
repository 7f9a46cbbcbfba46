using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.reward
{
    /// <summary>
    /// Main-menu widget for the "DAILY" reward: toggles available/unavailable panels and hands a
    /// used reward over to the lucky spin.
    /// </summary>
    public class MainMenuDailyReward : MonoBehaviour
    {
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
            reward = RewardsManager.Instance.GetReward(DAILY_REWARD);
            useRewardButton.onClick.AddListener(() => UseReward());
        }

        void OnEnable()
        {
            // Availability is checked each time the widget is enabled, so it reflects elapsed time
            // since the last use.
            if (reward.IsAvailable) {
                SetRewardAvailable();
            } else {
                SetRewardUnavailable();
            }
        }

        /// <Reward>
        void UseReward()
        {
            // Disabled before Use so a double tap cannot consume the reward twice.
            useRewardButton.interactable = false;

            reward.Use();
            SaveService saveService = Services.GetService<SaveService>();
            // The updated iteration and date are written into the save right after Use, before the
            // spin starts.
            saveService.Save.SetRewardSave(reward.Save);

            UIManager.Instance.LuckySpin.Show(OnLuckySpinComplete, OnSpinRewardSet, false);
        }

        void OnSpinRewardSet(SpinReward spinRward)
        {
            // The gatcha prize grants no gold and skips the save.
            if (spinRward == SpinReward.SecondGatcha) {
                return;
            }

            var saveService = Services.GetService<SaveService>();
            // The SpinReward value is itself the gold amount, so the enum's numbers must equal the
            // gold granted.
            saveService.Save.AddGold((int) spinRward);
            saveService.SaveGame(success =>
            {
                Kilogger.Debug("GAME SAVED AFTER REWARDED GOLD");
            }, true);
        }

        void OnLuckySpinComplete(SpinReward spinRward)
        {

        }

        /// <UI>
        void SetRewardAvailable()
        {
            useRewardButton.interactable = true;
            rewardAvailableGO.SetActive(true);
            rewardUnavailableGO.SetActive(false);
        }

        void SetRewardUnavailable()
        {
            rewardAvailableGO.SetActive(false);
            rewardUnavailableGO.SetActive(true);

            StopAllCoroutines();
        }

        public void OnDisable()
        {
            StopAllCoroutines();
        }
    }
}
