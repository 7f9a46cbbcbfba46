using System;
using System.Collections;
using UnityEngine;

namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// Full-screen panel that covers the scene changes: TransitionStart fades it in and calls back
    /// once the screen is covered, TransitionEnd fades it out. It is kept across scene loads.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TransitionPanelManager : MonoBehaviour
    {
        private static TransitionPanelManager instance;

        public static TransitionPanelManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<TransitionPanelManager>();
                    if (!instance)
                        Kilogger.Warn("There is no TransitionPanelManager but one script is trying to access it");
                }
                return instance;
            }
        }

        [SerializeField]
        [Range(0, 2)]
        private float fadeTime = 0.3f;

        private CanvasGroup group;

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);

            // Starts uncovered and click-through.
            group = GetComponent<CanvasGroup>();
            group.alpha = 0;
            group.blocksRaycasts = false;
        }

        /// <summary>
        /// The callback always runs on a later frame, never inside this call, so the caller can
        /// finish its own work first.
        /// </summary>
        public void TransitionStart(Action onScreenCovered)
        {
            StopAllCoroutines();
            group.blocksRaycasts = true;
            StartCoroutine(Fade(1, onScreenCovered));
        }

        public void TransitionEnd()
        {
            StopAllCoroutines();
            StartCoroutine(Fade(0, () => group.blocksRaycasts = false));
        }

        /// <summary>
        /// Realtime, so a paused game (timeScale 0) does not hold the panel.
        /// </summary>
        IEnumerator Fade(float target, Action onDone)
        {
            float start = group.alpha;
            float elapsed = 0;
            do
            {
                yield return null;
                elapsed += Time.unscaledDeltaTime;
                group.alpha = fadeTime > 0 ? Mathf.Lerp(start, target, elapsed / fadeTime) : target;
            }
            while (elapsed < fadeTime);
            group.alpha = target;

            onDone?.Invoke();
        }
    }
}
