/*
 * Turns Unity event-system pointer and drag callbacks on this UI object into plain C# events for
 * gallery code to subscribe to. A press raises OnTouch before any drag begins. Drag deltas are
 * passed on scaled to screen height. A release raises OnEndTouch and, for a short single click,
 * OnTap.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace telvivik.fluffyfall.ui
{

    public class GalleryControlPanel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
                                                      IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private float tapTime = 0.3f;
        [SerializeField]
        private float dragSensivity = 1f;

        public event Action OnBeginDragEvent;
        public event Action<Vector2> OnDragEvent;
        public event Action OnEndDragEvent;
        public event Action OnTouch;
        public event Action OnEndTouch;
        public event Action OnTap;

        public void OnBeginDrag(PointerEventData eventData)
        {
            OnBeginDragEvent?.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Dividing by screen height makes the delta independent of resolution: 108 pixels on a
            // 1080-pixel-high screen with dragSensivity 1 gives 0.1.
            OnDragEvent?.Invoke(eventData.delta * dragSensivity / Screen.height);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            OnEndDragEvent?.Invoke();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            OnTouch?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnEndTouch?.Invoke();

            // A tap is a single click, not part of a drag, released within tapTime seconds of the
            // press. The press time is unscaled, as the event system stamps it.
            if (OnTap != null && !eventData.dragging && Time.unscaledTime - eventData.clickTime < tapTime && eventData.clickCount == 1)
            {
                OnTap?.Invoke();
            }
        }
    }

}
