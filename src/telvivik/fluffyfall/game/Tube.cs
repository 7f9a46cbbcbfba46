/*
 * A pooled tube segment with three states. Awake hides it by deactivating its direct children. Use
 * shows it and calls OnPop on each TubeElement beneath it, and Release calls OnDepop, hides it
 * again, hands its coins back to the gold pool and fires OnReleased once. PopGold asks the gold
 * pool for one coin per placeholder and records the coins it receives, so Release can return
 * exactly those.
 */
namespace telvivik.fluffyfall.game {
    using System;
    using System.Collections.Generic;
    using telvivik.fluffyfall.data;
    using UnityEngine;

    using Random = UnityEngine.Random;

    public class Tube : MonoBehaviour {
        public Transform nextTubePosition;
        [SerializeField] private FluffyEventTrigger nextTubeTrigger;
        /// <summary>
        /// Length of the segment along the fall, which TubesPool adds up to fill its buffers and to
        /// space its trigger distances.
        /// </summary>
        [SerializeField] private float size;

        public float Size {
            get => size;
        }

        [Header("Gold settings")]
        [SerializeField] private List<Transform> coinPlaceholders;

        /// <summary>
        /// Only coins actually obtained by PopGold are kept here. Release empties the list after
        /// returning them, so no coin is handed back twice.
        /// </summary>
        private List<GoldCollider> popedGolds = new List<GoldCollider>();

        private void Awake() {
            foreach (Transform child in transform) {
                child.gameObject.SetActive(false);
            }
        }

        private bool used;
        public Action OnReleased;

        public void Use() {
            used = true;
            foreach (Transform child in transform) {
                child.gameObject.SetActive(true);
            }

            // Children are activated first because GetComponentsInChildren skips inactive objects
            // by default, and the elements would otherwise be missed.
            TubeElement[] tubeElements = GetComponentsInChildren<TubeElement>();
            foreach (TubeElement tubeElement in tubeElements)
            {
                tubeElement.OnPop();
            }
        }

        public void Release() {
            used = false;
            // Elements are gathered before the children are deactivated, for the same reason.
            TubeElement[] tubeElements = GetComponentsInChildren<TubeElement>();
            foreach (TubeElement tubeElement in tubeElements)
            {
                tubeElement.OnDepop();
            }
            foreach (Transform child in transform) {
                child.gameObject.SetActive(false);
            }

            foreach (GoldCollider gold in popedGolds) {
                GameManager.Instance.GoldPooling.ReleaseGold(gold);
            }
            popedGolds.Clear();
            
            OnReleased?.Invoke();
            // Nulled after invoking so a later Release cannot fire the old pool callback again;
            // the pool sets a fresh one whenever it selects this tube.
            OnReleased = null;
        }

        void OnDrawGizmos() {
            Gizmos.color = used ? Color.red : Color.blue;
            Gizmos.DrawSphere(transform.position, 3);
        }

        public void PopGold(bool forceGold) {
            foreach (Transform coinPlaceholder in coinPlaceholders) {
                var gold = GameManager.Instance.GoldPooling.RequestGold(forceGold);
                // RequestGold may return nothing, in which case that placeholder stays empty.
                if (gold) {
                    popedGolds.Add(gold);
                    gold.transform.position = coinPlaceholder.position;
                    gold.Pop();
                }
            }
        }
    }
}
