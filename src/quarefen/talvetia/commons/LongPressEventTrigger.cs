/*
 * Turns pointer input on a UI element into three events: press start, a single long press once the
 * hold outlasts the threshold, and press stop. The pointer handlers set the shared press flags and
 * start time, and Update polls them each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace quarefen.talvetia.commons
{
    /// <summary>
    /// Fires onLongPress once the pointer has been held down
    /// longer than durationThreshold seconds.
    /// </summary>
    public class LongPressEventTrigger : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        bool isPointerDown = false;
        bool longPressTriggered = false;
        float timePressStarted;
        [Range(0f, 5f)]
        public float durationThreshold = 2;

        public UnityEvent onPressStarted = new UnityEvent();
        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onPressStopped = new UnityEvent();

        void Update()
        {
            // longPressTriggered limits the event to one firing per press; with a threshold of 2
            // and a press at time 10, it fires on the first frame after time 12.
            if (isPointerDown && !longPressTriggered)
            {
                if (Time.time - timePressStarted > durationThreshold)
                {
                    longPressTriggered = true;
                    onLongPress.Invoke();
                }
            }
        }


        public void OnPointerDown(PointerEventData eventData)
        {
            this.timePressStarted = Time.time;
            isPointerDown = true;
            longPressTriggered = false;
            onPressStarted.Invoke();
        }


        public void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
            onPressStopped.Invoke();
        }


        /// <summary>
        /// Leaving the element ends the press just as a release does, so onPressStopped can fire
        /// without a pointer up.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerDown = false;
            onPressStopped.Invoke();
        }
    }
}
