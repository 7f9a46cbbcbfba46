/*
 * A UI Graphic that turns one pointer into a virtual joystick, plus tap, long-press and swipe
 * events. OnPointerDown claims a pointer id and starts a long-press coroutine. Dragging shows the
 * stick and clamps the offset from the press point to the scaled radius. Pointer up or drag end
 * frees the stick and may raise a tap or a swipe. Update decays the offset when not dragging,
 * optionally smooths it, and publishes it divided by the radius every frame. Long-press events
 * also drive the fill amount of a feedback image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using quarefen.core;

namespace quarefen.virtualinput {
    
    public class VirtualJoystickUI : Graphic, IPointerDownHandler, IDragHandler, IPointerUpHandler ,IBeginDragHandler, IEndDragHandler {
        
        [Header("Drag Parameters")]
        [Range(0, 200)]
        [SerializeField] float radius = 50;
        [SerializeField] [Range(0, 0.5f)] float smoothTime = .01f;
        [SerializeField] [Range(0, 1f)] float gravity = 1;
        
        [Header("Long Press Parameters")]
        [SerializeField] [Range(0, 1)] float longPressThreshold = 0.4f; // Seconds before long press is triggered
        
        [Header("SwipeParameters")]
        [SerializeField] [Range(0, 1)] float swipeMaxTime = 0.3f; // Max time for a swipe to be valid
        [SerializeField] [Range(0, 300)]
        float swipeMinDistance = 100; // Minimum distance for a swipe to be valid

        
        [Header("UI")]
        [SerializeField] GameObject finger = null;
        [SerializeField]  GameObject boundCircle = null;
        [SerializeField] Image longPressFeedback;
        
        [SerializeField] bool smooth = false;

        // Input Related
        int touchId = -1;

        /// <summary>
        /// Scaled by lossyScale.x so the clamp matches screen distance; radius 50 at scale 2 gives
        /// 100.
        /// </summary>
        float scaledRadius => radius * transform.lossyScale.x;
        Vector2 center;
        Vector2 joystickPosition;
        Vector2 joystickVel;
        Vector2 joystickSmoothedPosition;

        bool dragging;
        
        float pointerDownTime;
        bool wasLongPressTriggered;
        /// <summary>
        /// While dragging the offset is clamped to scaledRadius, so its magnitude stays at or below
        /// 1; offset (60,80) with scaledRadius 100 gives (0.6,0.8).
        /// </summary>
        public Vector2 Value => joystickPosition / scaledRadius;
        public Vector2 SmoothedValue => (smooth ? joystickSmoothedPosition : joystickPosition) / scaledRadius;

        public event Action<Vector2> JoystickUpdate;
        public event Action OnTap;
        public event Action<float> OnLongPressPrepare;
        public event Action<float> OnLongPressProgress;
        public event Action OnLongPressCanceled;
        public event Action OnLongPress;
        public event Action OnLongPressReleased;
        public event Action<Vector2> OnSwipe;

        
        Coroutine longPressCoroutine;

        protected override void Awake() {
            base.Awake();
            RectTransform boundCircleRectTransform = boundCircle.GetComponent<RectTransform>();
            // The bound circle is sized to the unscaled diameter, radius times two.
            boundCircleRectTransform.sizeDelta = new Vector2 {
                x = radius * 2,
                y = radius * 2
            };
            boundCircle.SetActive(false);
            finger.SetActive(false);

            // Wires the fill image to the long-press lifecycle: partial while preparing, full once
            // triggered, empty on cancel or release.
            OnLongPressPrepare += LongPressFeedbackPrepare;
            OnLongPress += LongPressFeedbackPerformed;
            OnLongPressCanceled += LongPressFeedbackReset;
            OnLongPressReleased += LongPressFeedbackReset;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Kilogger.Debug("VIRTUAL JOYSTICK :: ON POINTER DOWN : " + touchId+ "/" + eventData.pointerId);
            // The first pointer claims the joystick, and other pointers are ignored until
            // ResetJoystick sets touchId back to -1.
            if (touchId == -1)
            {
                touchId = eventData.pointerId;
            }
            if (eventData.pointerId != touchId) return;
            // Unscaled time keeps long-press and swipe timing independent of Time.timeScale.
            pointerDownTime = Time.unscaledTime;
            
            // Start tracking the long press
            longPressCoroutine = StartCoroutine(LongPressCoroutine());
         
            longPressFeedback.transform.position = eventData.position;
            center = eventData.position;
        }


        IEnumerator LongPressCoroutine()
        {
            wasLongPressTriggered = false;
            while (true) {
                float timePassed = Time.unscaledTime - pointerDownTime;

                // With threshold 0.4, at 0.2 seconds prepare receives 0.5; past 0.4 OnLongPress
                // fires once, while progress keeps receiving raw seconds every frame.
                if (timePassed > longPressThreshold) {
                    if (!wasLongPressTriggered)
                    {
                        wasLongPressTriggered = true;
                        OnLongPress?.Invoke();
                    }
                }
                else
                {
                    // A drag that starts before the threshold cancels the long press; once the
                    // threshold has passed, dragging no longer stops the coroutine.
                    if (dragging)
                    {
                       ReleaseLongPress();
                        yield break;
                    }

                    OnLongPressPrepare?.Invoke(timePassed / longPressThreshold); // OnLongPressPreparing
                }
                
                OnLongPressProgress?.Invoke(timePassed); // OnLongPressHolding
                
                yield return null;
            }
        }

        /// <summary>
        /// Returns true only when the long press had already fired, which tells OnPointerUp the
        /// release is not a tap.
        /// </summary>
        bool ReleaseLongPress()
        {
            if (longPressCoroutine == null) return false;
            StopCoroutine(longPressCoroutine);
            longPressCoroutine = null;
            if (wasLongPressTriggered)
            {
                OnLongPressReleased?.Invoke();
                wasLongPressTriggered = false;
                return true;
            }
            else
            {
                OnLongPressCanceled?.Invoke();
            }

            return false;

        }

        public void OnPointerUp(PointerEventData eventData) {
            Debug.Log("POINTER UP");
            if (eventData.pointerId != touchId) return;

            // A release after a long press is not a tap, but frees the stick unless a drag
            // ends it in OnEndDrag.
            if (ReleaseLongPress())
            {
                if (eventData.dragging == false)
                    ResetJoystick();
                return;
            }
            
            // A release with no drag counts as a tap; after a drag, OnEndDrag frees the stick
            // instead.
            if (eventData.dragging == false) {
                OnTap?.Invoke();
                ResetJoystick();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.pointerId != touchId) return;
            dragging = true;
            
            boundCircle.SetActive(true);
            finger.SetActive(true);
            boundCircle.transform.position = center;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.pointerId != touchId) return;
            
            Vector2 posButton = eventData.position; 
            // Press at (100,100) dragged to (300,100) with scaledRadius 50 gives offset (50,0), so
            // the finger sits at (150,100).
            joystickPosition = Vector3.ClampMagnitude(eventData.position - center, scaledRadius);
            posButton = center + joystickPosition;
            finger.transform.position = posButton;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Debug.Log("VIRTUAL JOYSTICK :: ON END DRAG : " + touchId + " / " + eventData.pointerId);
            if (eventData.pointerId != touchId) return;
      
            // The swipe distance comes from pressPosition, so resetting first does not affect it.
            ResetJoystick();
            HandleSwipe(eventData);
        }


        void HandleSwipe(PointerEventData eventData)
        {
            Debug.Log("VIRTUAL JOYSTICK :: SWIPE TIME " + (Time.unscaledTime - pointerDownTime));
            // A swipe needs the whole gesture since pointer down to take at most swipeMaxTime and
            // to cover at least swipeMinDistance; for example, 0.2 seconds and 150 pixels with the
            // defaults fires a normalised direction.
            if (Time.unscaledTime - pointerDownTime > swipeMaxTime) return;

            
            Vector2 swipe = eventData.position - eventData.pressPosition;
            Debug.Log("VIRTUAL JOYSTICK :: SWIPE VECTOR " + swipe.magnitude);
            if (swipe.magnitude < swipeMinDistance) return;
            OnSwipe?.Invoke(swipe.normalized);

        }

        void ResetJoystick()
        {
            touchId = -1;
            boundCircle.SetActive(false);
            finger.SetActive(false); 

            dragging = false;

        }


        public void Update()
        {
            // With gravity 1 the factor is 0 and the offset snaps to zero; with gravity 0.5 and
            // deltaTime 0.02 it is scaled by 0.01.
            if(!dragging)
                joystickPosition *= (1f - gravity) * Time.deltaTime;

            if (smooth)
            {
                // Eases toward the raw offset over about smoothTime, with no cap on speed.
                joystickSmoothedPosition = Vector2.SmoothDamp(joystickSmoothedPosition,
                    joystickPosition, ref joystickVel, smoothTime, Mathf.Infinity,
                    Time.deltaTime);
            }
            // Fires every frame, even when idle, with the smoothed or raw offset divided by the
            // scaled radius.
            if (JoystickUpdate != null) {
                if(smooth)
                    JoystickUpdate(joystickSmoothedPosition / scaledRadius);
                else
                    JoystickUpdate(joystickPosition / scaledRadius);
            }
            
        }

        void LongPressFeedbackPerformed()
        {
            longPressFeedback.fillAmount = 1;
        }
        
        void LongPressFeedbackReset()
        {
            longPressFeedback.fillAmount = 0;
        }
        
        /// <summary>
        /// Progress runs from 0 toward 1 before the threshold and fills the image by that fraction.
        /// </summary>
        void LongPressFeedbackPrepare(float progress)
        {
            longPressFeedback.fillAmount = progress;
        }
    }
}
