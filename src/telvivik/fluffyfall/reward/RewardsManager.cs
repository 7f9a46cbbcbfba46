/*
 * Single scene component that builds Reward objects from serialized reward data and the player's
 * save. Instance finds the component lazily if Awake has not set it yet. Awake destroys any later
 * duplicate.
 */
using UnityEngine;

using quarefen.core;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.services.save.v1_0_13;

namespace telvivik.fluffyfall.reward
{
    public class RewardsManager : MonoBehaviour
    {
        private static RewardsManager instance;

        [SerializeField] Rewards rewardsData;

        public static RewardsManager Instance {
            get {
                if (!instance) {
                    // Returns null, after the warning, when the scene has no RewardsManager.
                    instance = FindObjectOfType(typeof(RewardsManager)) as RewardsManager;
                    if (!instance) {
                        Kilogger.Warn("There is no RewardsManager but one script is trying to access it");
                    }
                }
                return instance;
            }
        }

        void Awake()
        {
            if (instance) {
                if (instance != this) {
                    Destroy(gameObject);
                }
            } else {
                instance = this;
            }
        }

        public Reward GetReward(string rewardName)
        {
            // List.Find returns the first entry whose name equals rewardName exactly, or null if
            // none does.
            Rewards.RewardData data = rewardsData.rewards.Find(r => r.name == rewardName);
            SaveService saveService = Services.GetService<SaveService>();
            RewardSave save =  saveService.Save.GetRewardSave(data);

            // Each call builds a new Reward, so separate callers hold separate instances.
            return new Reward(data, save);
        }
    }
}
