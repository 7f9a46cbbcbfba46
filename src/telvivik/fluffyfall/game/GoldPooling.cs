/*
 * Keeps a stack of reusable gold pickups under this object, filled with goldStartNumber copies at
 * Start and grown one at a time when empty. RequestGold rolls against the gameplay probability,
 * adjusted by the equipped skin, before popping a gold. ReleaseGold moves a gold back to the
 * pool's position and pushes it. Each copy's collection is relayed through OnGoldCollected, and
 * each successful request raises OnGoldPopped.
 */
using System;
using System.Collections.Generic;
using quarefen.core;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using UnityEngine;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.game
{
    /// <summary>
    /// Objet pour la récupération / mise en cache des items Gold
    /// </summary>
    public class GoldPooling : MonoBehaviour
    {
        [Header("Pooling")]
        [SerializeField]
        private GoldCollider goldTemplate;
        [SerializeField]
        private int goldStartNumber;
        private float currentProbability;
        private float randomFailure;
        public event Action OnGoldPopped;
        private Stack<GoldCollider> golds = new Stack<GoldCollider>();
        public event Action OnGoldCollected;
        private int requestCount;
        private SaveService saveService;
        
        public void Start()
        {
            saveService = Services.GetService<SaveService>();
            for (int i = 0; i < goldStartNumber; i++)
            {
                InstanciateGold();
            }
        }

        private void InstanciateGold()
        {
            var newGold = Instantiate(goldTemplate, transform, false);
            // Every pooled copy forwards its own collection event here, so listeners subscribe
            // once to the pool rather than to each gold.
            newGold.OnGoldCollected += () => { OnGoldCollected?.Invoke(); };
            golds.Push(newGold);
        }

        /// <summary>
        /// Link a gold to a platform
        /// </summary>
        public GoldCollider RequestGold(bool forceGold)
        {
            // During an accepted challenge no gold is handed out, and the miss counter is left
            // unchanged.
            if( GameManager.Instance.CurrentChallenge != null && GameManager.Instance.CurrentChallenge.Accepted){
                return null;
            }

            if (!forceGold) {
                float randomProba = UnityEngine.Random.value;
                float probabilityLine = GameManager.Instance.CurrentGameplay.goldPopProbability;
                if (saveService.Save.Skin.HasAttribute(Attribute.goldProbaUp)) {
                    probabilityLine *= DataManager.Instance.Skins.goldProbaMultiplier;
                }
                else if (saveService.Save.Skin.HasAttribute(Attribute.goldProbaDown)) {
                    probabilityLine /= DataManager.Instance.Skins.goldProbaMultiplier;
                }
                if (randomProba > probabilityLine) {
                    randomFailure += 1;
                    // Consecutive misses raise randomFailure, and a miss still yields a gold once
                    // 1/randomFailure no longer exceeds the probability. With probabilityLine
                    // 0.25, misses one to three give 1, 0.5 and 0.33 and return null, while the
                    // fourth gives 0.25 and falls through, so no more than three requests in a row
                    // come back empty.
                    if ((1f / randomFailure > probabilityLine))
                        return null;
                }
            }
            // Any gold handed out, forced or rolled, restarts the miss count.
            randomFailure = 0;

            // An empty stack grows by one, so a request never fails for lack of pooled items.
            if (golds.Count == 0)
            {
                InstanciateGold();
            }

            OnGoldPopped?.Invoke();
            return golds.Pop();
        }

        /// <summary>
        /// Release a gold from a platform
        /// </summary>
        public void ReleaseGold(GoldCollider gold)
        {
            // Returned golds go back onto the pool object and are handed out again last in, first
            // out.
            gold.transform.position = transform.position;
            golds.Push(gold);
        }
    }
}
