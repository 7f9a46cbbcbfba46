/*
 * Streams tube segments along a vertical fall. Each GameplaySetup gets a Pool of instantiated
 * tubes parked at poolPos. PopTubes draws weighted random tubes from the current pool and chains
 * each one to the previous tube's nextTubePosition until the ahead buffer is full, queuing a
 * trigger at the running distance where each tube starts. PoolingCoroutine fires those triggers as
 * GameManager.TotalDistance passes them, which refills ahead and releases the oldest tubes behind.
 * It also records where the last released tube sat, so PopBehind can stack rewind tubes above it.
 * CreateAndLoadPool, LoadRewindPool and SwitchPool are expected before StartPooling.
 */
namespace telvivik.fluffyfall.game {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using telvivik.fluffyfall.data;
    using UnityEngine;

    using Random = UnityEngine.Random;

    public class TubesPool : MonoBehaviour {
        /// <summary>
        /// loadedTubes holds every instance and availableTubes those not in use. SelectTube removes
        /// an instance from availableTubes, and the OnReleased callback it installs puts that
        /// instance back.
        /// </summary>
        private class Pool
        {
            public GameplaySetup setup;
            public bool IsLoaded { get; private set; }
            public Transform ununsedPos;
            private List<TubeInstance> loadedTubes;
            private List<TubeInstance> availableTubes;

            public void Load()
            {
                // Calling Load on a loaded pool destroys the existing instances and creates new
                // ones.
                IsLoaded = true;
                //remove old tubes
                if (loadedTubes != null)
                {
                    foreach (var tube in loadedTubes)
                    {
                        Destroy(tube.instance.gameObject);
                    }
                    loadedTubes.Clear();
                }
                loadedTubes = new List<TubeInstance>();
                foreach (var tubeTemplate in setup.tubes)
                {
                    loadedTubes.Add(LoadTube(tubeTemplate));
                }

                // A separate copy, so removing selected tubes does not shrink loadedTubes.
                availableTubes = new List<TubeInstance>(loadedTubes);
            }

            public void Unload()
            {
                IsLoaded = false;
                foreach (var tube in loadedTubes)
                {
                    Destroy(tube.instance.gameObject);
                }
                loadedTubes.Clear();
                availableTubes.Clear();
            }

            private TubeInstance LoadTube(TubeSetup tubeTemplate)
            {
                TubeInstance tube = new TubeInstance();
                tube.template = tubeTemplate;
                // Parented to the parking transform with worldPositionStays false, so each
                // instance starts at ununsedPos; Tube.Awake then hides its children.
                tube.instance = Instantiate(tubeTemplate.tubeTemplate, ununsedPos, false);
                return tube;
            }

            public void Reset()
            {
                availableTubes.Clear();
                foreach (var tube in loadedTubes)
                {
                    // The callback is cleared before Release, because Release would otherwise
                    // invoke OnTubeReleased and add the tube a second time to the list being
                    // rebuilt.
                    tube.instance.OnReleased = null;
                    tube.instance.Release();
                    tube.instance.transform.position = ununsedPos.position;
                    availableTubes.Add(tube);
                }
            }

            public TubeInstance SelectTube(TubeInstance lastTube)
            {
                // Weighted random choice. A tube is skipped when its category appears in the last
                // tube's incompatibility list, or when its weight at the current score is 0.
                float totalWeight = 0f;
                var candidateTubes = new List<TubeInstance>();

                foreach (var i in availableTubes)
                {
                    if (lastTube != null && lastTube.template != null && lastTube.template.categoryIncompatibility.Contains(i.template.category))
                    {
                        continue;
                    }

                    float weight = i.template.GetProbability(GameManager.Instance.currentScore);
                    if (weight == 0f)
                        continue;
                    totalWeight += weight;
                    candidateTubes.Add(i);
                }

                // If every candidate was filtered out, candidateTubes is empty and the lookup
                // below throws.
                float random = UnityEngine.Random.Range(0.0f, totalWeight);

                totalWeight = 0f;
                int selectedIndex = 0;

                // Walks the cumulative weights until one exceeds the roll. With weights 1 and 3
                // the total is 4, and a roll of 2.5 passes 1, then stops at 4 with index 1. A roll
                // landing exactly on the total exceeds no sum, so the index stays 0.
                for (int i = 0; i < candidateTubes.Count; i++) {
                    // Recomputed rather than stored, which assumes the score does not change
                    // between the two passes.
                    totalWeight += candidateTubes[i].template.GetProbability(GameManager.Instance.currentScore);
                    if (totalWeight > random) {
                        selectedIndex = i;
                        break;
                    }
                }

                var selectedTube = candidateTubes[selectedIndex];
                // When Tube.Release fires this callback, the tube goes back to availableTubes and
                // is parked.
                selectedTube.instance.OnReleased = () => OnTubeReleased(selectedTube);
                availableTubes.Remove(selectedTube);
                return selectedTube;
            }

            private void OnTubeReleased(TubeInstance tube)
            {
                tube.instance.OnReleased = null;
                availableTubes.Add(tube);
                tube.instance.transform.position = ununsedPos.position;
            }
        }

        /// <summary>
        /// Pairs a setup entry with the Tube spawned from it, so selection can read the entry's
        /// category and probability.
        /// </summary>
        private class TubeInstance {
            public TubeSetup template;
            public Tube instance;
        }

        [Header("Setup")]
        [SerializeField] private Transform poolPos;
        [SerializeField] private Transform firstTubePos;
        [SerializeField] private GameplaySetup rewindSetup;
        [SerializeField] private List<int> possibleRotations;

        /// <summary>
        /// tubesAheadCount counts popped tubes whose trigger has not fired yet, and tubesBackCount
        /// counts those passed but not yet released.
        /// </summary>
        private int tubesAheadCount;
        private int tubesBackCount;

        [Header("Pooling")]
        [SerializeField] private int minTubesAhead = 2;
        [SerializeField] private int minTubesBack = 2;
        [SerializeField] private float tutoBufferLength = 100;
        [SerializeField] private float tutoBufferBackDistance = 20;
        [SerializeField] private float ingameBufferLength = 200;
        [SerializeField] private float ingameBufferBackDistance = 20;

        /// <summary>
        /// FIFO in placement order, so Dequeue always yields the oldest, topmost tube.
        /// </summary>
        private Queue<TubeInstance> usedTubes = new Queue<TubeInstance>();
        private Dictionary<GameplaySetup, Pool> pools = new Dictionary<GameplaySetup, Pool>();

        private Pool currentPool;
        private Pool rewindPool;
        private TubeInstance lastTube;
        private Transform nextTubePos;
        /// <summary>
        /// Position just below the last tube released from behind; PopBehind builds upward from
        /// here.
        /// </summary>
        private Vector3 previousTubePos;

        [Header("Debug")]
        [SerializeField] private float tubeBufferLength;
        [SerializeField] private float tubeBufferBackDistance;
        [SerializeField] private float behindTubeFillDistance;
        [SerializeField] private float aheadTubeFillDistance;

        private Queue<TubeTrigger> nextPoolingTriggers = new Queue<TubeTrigger>();

        /// <summary>
        /// Fall distance at which the next popped tube's trigger fires. It starts at 15 and grows
        /// by the size of each popped tube.
        /// </summary>
        private float nextPoolingTriggerDistance;

        /// <summary>
        /// Reuses the pool for a setup and loads it only when needed, so repeated calls do not
        /// reinstantiate its tubes.
        /// </summary>
        public void CreateAndLoadPool(GameplaySetup setup) {
            Pool pool = null;
            if (pools.ContainsKey(setup))
            {
                pool = pools[setup];
            }
            else
            {
                pool = new Pool { setup = setup, ununsedPos = poolPos };
                pools[setup] = pool;
            }

            if (!pool.IsLoaded)
            {
                pool.Load();
            }
        }

        public void Unload(GameplaySetup setup) {
            if (pools.ContainsKey(setup))
            {
                pools[setup].Unload();
            }
        }

        public void LoadRewindPool()
        {
            if (rewindPool == null)
            {
                rewindPool = new Pool { setup = rewindSetup, ununsedPos = poolPos };
            }

            if (!rewindPool.IsLoaded)
            {
                rewindPool.Load();
            }
        }

        public void UnloadRewindPool()
        {
            rewindPool.Unload();
        }

        /// <summary>
        /// With reset, every placed tube is released and placement restarts at firstTubePos;
        /// without it, tubes from the new pool continue the chain. The setup must already have a
        /// pool, or the dictionary lookup throws.
        /// </summary>
        public void SwitchPool(GameplaySetup setup, bool reset) {
            Kilogger.Debug("TUBE POOLING :: SWITCHING TO POOL " + setup.name);
            if (reset) {
                foreach (TubeInstance usedTube in usedTubes) {
                    usedTube.instance.Release();
                }

                nextTubePos = firstTubePos;
                usedTubes.Clear();
            }

            currentPool = pools[setup];
        }

        /// <summary>
        /// Starts with the tutorial buffer sizes and empty fill distances, resets every pool, then
        /// fills ahead immediately.
        /// </summary>
        public void StartPooling() {
            tubeBufferLength = tutoBufferLength;
            tubeBufferBackDistance = tutoBufferBackDistance;

            behindTubeFillDistance = 0;
            aheadTubeFillDistance = 0;

            nextPoolingTriggers.Clear();

            nextPoolingTriggerDistance = 15;

            foreach (var pool in pools.Values) {
                pool.Reset();
            }
            // Stopping first ensures only one PoolingCoroutine runs.
            StopAllCoroutines();
            StartCoroutine(PoolingCoroutine());
            PopTubes();
        }

        public void StopPooling() {
            StopAllCoroutines();
            Clear();
        }

        /// <summary>
        /// Works on negated y, so a larger value lies further down. With previousTubePos.y at -100
        /// and backDistance 30, current is 100, the roll-back point is 70 and the loop runs while
        /// current exceeds 21. Tubes of size 49 land at y -51 and then -2, leaving current at 2.
        /// The fixed 49 adds one tube height of margin. These tubes are not queued in usedTubes;
        /// they go back only through rewindPool.Reset.
        /// </summary>
        public float PopBehind(float backDistance) {
           
            float rollBackCoordinate = -previousTubePos.y - backDistance;
            float currentBackCoordinate = -previousTubePos.y;
            int tubeHeight = 49;
          
            Debug.Log("Current back "+currentBackCoordinate);
            Debug.Log("Roll back "+ (rollBackCoordinate-tubeHeight));
            while (currentBackCoordinate > rollBackCoordinate - tubeHeight)
            {
                Debug.Log("Current back " + currentBackCoordinate);
                Debug.Log("POP ONE TUBE BEHIND");
                TubeInstance t = rewindPool.SelectTube(null);
                t.instance.Use();
                t.instance.transform.position = previousTubePos + Vector3.up * t.instance.Size;
                previousTubePos = t.instance.transform.position;
                currentBackCoordinate = -previousTubePos.y;
            }

            return rollBackCoordinate;
        }

        IEnumerator PoolingCoroutine() {
            while (true)
            {
                var totalDistance = GameManager.Instance.TotalDistance;
                // At most one trigger is handled per frame.
                if (nextPoolingTriggers.Count > 0 && totalDistance > nextPoolingTriggers.Peek().distance) {
                    OnPopNextTubeTrigger(nextPoolingTriggers.Dequeue());
                }
                yield return null;
            }
        }

        /// <summary>
        /// The passed tube moves from the ahead tally to the behind tally. Ahead is refilled before
        /// depopping, and the tube joins the behind counts only after DepopTubes, so it cannot be
        /// released in the same pass.
        /// </summary>
        private void OnPopNextTubeTrigger(TubeTrigger trigger) {
            aheadTubeFillDistance -= trigger.tube.Size;
            tubesAheadCount--;
            PopTubes();
            DepopTubes();
            tubesBackCount++;
            behindTubeFillDistance += trigger.tube.Size;
        }

        private void PopTubes() {
            // Runs until both the length and the count minimums hold. With a buffer of 100 and
            // tubes of size 49, fill goes 49, 98, 147, popping three tubes with triggers at 15, 64
            // and 113.
            while (aheadTubeFillDistance < tubeBufferLength || tubesAheadCount < minTubesAhead) {
                tubesAheadCount++;
                TubeInstance t = currentPool.SelectTube(lastTube);
                t.instance.Use();
                // The trigger takes the distance before this tube's size is added, so each trigger
                // marks where its tube begins.
                nextPoolingTriggers.Enqueue(new TubeTrigger { distance = nextPoolingTriggerDistance, tube = t.instance });
                PrepareTube(t);
                nextPoolingTriggerDistance += t.instance.Size;
                PlaceTube(t, false);
                usedTubes.Enqueue(t);
                aheadTubeFillDistance += t.instance.Size;
                lastTube = t;
            }
        }
        private class TubeTrigger {
            public float distance;
            public Tube tube;
        }

        private void DepopTubes() {
            // Releases the oldest tubes while the behind length exceeds the back distance and at
            // least minTubesBack tubes are counted. Each pass also resets the rewind pool,
            // clearing anything PopBehind placed.
            while (behindTubeFillDistance > tubeBufferBackDistance && tubesBackCount >= minTubesBack) {
                rewindPool.Reset();
                tubesBackCount--;
                TubeInstance t = usedTubes.Dequeue();
                // Read before Release, while the transform still holds the tube's placed position.
                previousTubePos = t.instance.transform.position - Vector3.up * t.instance.Size;
                t.instance.Release();
                behindTubeFillDistance -= t.instance.Size;
            }
        }

        /// <summary>
        /// The larger ahead buffer fills at once; the new back distance applies at the next
        /// trigger.
        /// </summary>
        public void IncreaseBufferToIngame() {
            tubeBufferLength = ingameBufferLength;
            tubeBufferBackDistance = ingameBufferBackDistance;

            PopTubes();
        }

        void PrepareTube(TubeInstance tube) {
        }

        void PlaceTube(TubeInstance tube, bool forceGold) {
            tube.instance.transform.position = nextTubePos.position;
            int rotationIndex = Random.Range(0, possibleRotations.Count);
            // Rotates about the down axis by a randomly chosen listed angle in degrees;
            // possibleRotations needs at least one entry.
            tube.instance.transform.rotation = Quaternion.AngleAxis(possibleRotations[rotationIndex], Vector3.down);
            // Taken after the rotation, so the next tube attaches at this tube's rotated exit
            // marker.
            nextTubePos = tube.instance.nextTubePosition;
            tube.instance.PopGold(forceGold);
        }

        /// <summary>
        /// The queue is replaced rather than drained, because resetting the current pool already
        /// releases and parks its instances. The rewind pool must exist here.
        /// </summary>
        public void Clear() {
            tubesAheadCount = 0;
            tubesBackCount = 0;
            nextPoolingTriggers.Clear();
            nextPoolingTriggerDistance = 15;
            nextTubePos = firstTubePos;
            if (currentPool != null) {
                currentPool.Reset();
            }
            rewindPool.Reset();
            usedTubes = new Queue<TubeInstance>();
        }
    }
}
