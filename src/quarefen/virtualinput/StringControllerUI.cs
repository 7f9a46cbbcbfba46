/*
 * Drives an on-screen stick: one pointer at a time moves the dot within a circle around its
 * starting position. Drag begin, move and end are reported as offsets scaled so the rim has length
 * 1. touchId holds the owning pointer, or -1 when free. Pointer down claims it. End drag, or a
 * pointer up without a drag, frees it and returns the dot to its start.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace quarefen.virtualinput
{
    public class StringControllerUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {

        [SerializeField] private RectTransform dot = null;
        [SerializeField] private float radius = 0.0f;
        private Vector2 originalDotPos;

        public event Action<Vector2> BeginDragEvent;
        public event Action<Vector2> DragEvent;
        public event Action<Vector2> EndDragEvent;

        int touchId = -1;

        void Start()
        {
            originalDotPos = dot.position;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only a free controller takes a new pointer; a second finger while one is held is
            // ignored.
            if (touchId == -1)
            {
                touchId = eventData.pointerId;
            }
            if (touchId != eventData.pointerId)
            {
                return;
            }

            Vector2 input = CorrectInput(eventData.position);
            dot.position = originalDotPos + input;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (touchId != eventData.pointerId)
            {
                return;
            }

            Vector2 input = CorrectInput(eventData.position);
            dot.position = originalDotPos + input;
            BeginDragEvent?.Invoke(NormalizedInput(input));
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (touchId != eventData.pointerId)
            {
                return;
            }

            Vector2 input = CorrectInput(eventData.position);
            dot.position = originalDotPos + input;
            DragEvent?.Invoke(NormalizedInput(input));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (touchId != eventData.pointerId)
            {
                return;
            }
            //Correct input
            Vector2 input = CorrectInput(eventData.position);
            // The event gets the final clamped offset before the touch is released and the dot
            // recentered.
            EndDragEvent?.Invoke(NormalizedInput(input));
            touchId = -1;
            dot.position = originalDotPos;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (touchId != eventData.pointerId)
            {
                return;
            }

            // While a drag is in progress OnEndDrag does the release, so pointer up leaves the
            // touch alone.
            if (eventData.dragging)
            {
                return;
            }
            touchId = -1;
            dot.position = originalDotPos;
        }

        /// <summary>
        /// Returns the offset from the dot's start, clamped to the scaled radius; with radius 100
        /// at scale 1, an offset of (300,400) becomes (60,80).
        /// </summary>
        private Vector2 CorrectInput(Vector2 input)
        {
            input = input - originalDotPos;
            //Magnitude correction
            return Vector2.ClampMagnitude(input, radius * transform.lossyScale.x);
        }

        private Vector2 NormalizedInput(Vector2 input)
        {
            // Divides by the same scaled radius, so (60,80) above becomes (0.6,0.8), a magnitude
            // of at most 1.
            return input / (radius * transform.lossyScale.x);
        }
    }
}
