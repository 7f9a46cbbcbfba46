/*
 * Base class for UI panels shown and hidden through their CanvasGroup, with subclasses supplying
 * the visual transition in DoShow and DoHide. Panels start hidden in Awake, and the Hidden flag
 * makes repeated Show or Hide calls do nothing. An optional Canvas on the same object can also be
 * switched off, either at once or after a delay.
 */
using quarefen.tools.editortools;
using System.Collections;
using UnityEngine;

namespace telvivik.fluffyfall.ui
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class HideableUI : MonoBehaviour
    {
        protected CanvasGroup group;
        protected Canvas canvas;

        [SerializeField]
        protected bool disableCanvasOnHide = true;
        [SerializeField]
        protected bool interactable = true;
        [SerializeField]
        [ActivatedBy("disableCanvasOnHide")]
        protected float disableDelay;

        public bool Hidden { get; protected set; }

        public virtual void Awake()
        {
            Hidden = true;
            group = GetComponent<CanvasGroup>();
            canvas = GetComponent<Canvas>();
            group.interactable = false;
            group.blocksRaycasts = false;
            // GetComponent returns null when no Canvas is attached, so canvas toggling is skipped
            // in that case.
            if (canvas && disableCanvasOnHide)
                canvas.enabled = false;
        }

        public void Show()
        {
            if (Hidden)
            {
                Hidden = false;
                // Stops a pending DisableOnDelay from a recent Hide, which would otherwise switch
                // the canvas off after it was shown.
                StopAllCoroutines();
                group.interactable = interactable;
                group.blocksRaycasts = interactable;
                DoShow();
                
                if (canvas && disableCanvasOnHide)
                    canvas.enabled = true;
            }
        }

        public void Hide()
        {
            if (!Hidden)
            {
                Hidden = true;
                group.interactable = false;
                group.blocksRaycasts = false;
                DoHide();
                if (canvas && disableCanvasOnHide)
                {
                    if (disableDelay == 0)
                    {
                        canvas.enabled = false;
                    }
                    else
                    {
                        StartCoroutine(DisableOnDelay());
                    }
                }
            }
        }

        IEnumerator DisableOnDelay()
        {
            // Real time is used, so the delay still elapses while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(disableDelay);
            canvas.enabled = false;
        }

        protected abstract void DoShow();
        protected abstract void DoHide();
    }
}
