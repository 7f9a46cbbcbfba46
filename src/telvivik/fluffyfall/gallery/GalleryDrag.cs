/*
 * Scrolls a row of gallery items sideways under drags from a GalleryControlPanel, then lets it
 * glide and settle with an item at a fixed center point. Drag events add up in dragDelta; each
 * Update first finds the item nearest the center and its snap target, then Move applies the
 * frame's drag. LateUpdate clears dragDelta while dragging, so it holds one frame's input. On
 * release the average of recent frame deltas drives an inertial glide, and once the leftover speed
 * is low the gallery eases the snap target onto the center. Focus changes and border overshoot are
 * reported through events.
 */
using DG.Tweening;
using telvivik.fluffyfall.ui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.gallery
{
    /// <summary>
    /// Moving average of the last count values (10). Setting Value enqueues the new value, drops
    /// the oldest beyond ten and stores the mean of what remains; reading Value returns that mean.
    /// Setting (1,0,0) then (3,0,0) after a Reset reads back (2,0,0).
    /// </summary>
    class AvgVector3
    {
        private Vector3 currentValue = new Vector3();
        private int count = 10;
        private Queue<Vector3> values = new Queue<Vector3>();

        public Vector3 Value { get => currentValue; 
            set {
                values.Enqueue(value);
                if (values.Count > count)
                {
                    values.Dequeue();
                }

                currentValue = Vector3.zero;
                foreach (Vector3 v in values)
                {
                    currentValue += v;
                }

                // The queue holds at least the value just added, so the divisor is at least one.
                currentValue /= values.Count;
            }
        }

        public void Reset()
        {
            currentValue = new Vector3();
            values.Clear();
        }
    }

    public class GalleryDrag : MonoBehaviour
    {
        [SerializeField, Range(0f, 10f)]
        private float swipeSpeed = 1f;
        [SerializeField, Range(0, 1f)]
        private float smoothTime = 0.5f;
        [SerializeField, Range(0f, 5f)]
        private float dragFriction = 0.9f;
        [SerializeField, Range(0f, 0.3f)]
        private float dragFloorVelocity = 0f;
        [SerializeField, Range(0f, 1f)]
        private float minDistanceToDrag = 0f;

        /// <summary>
        /// How far past either end, along x, the gallery may be dragged; overflowPercentTrigger is
        /// the fraction of it that must be passed while not dragging for OnGalleryHitBorder to
        /// fire.
        /// </summary>
        [SerializeField]
        private float galleryOverflow = 1f;

        [SerializeField, Range(0f, 1f)]
        private float overflowPercentTrigger = 0.5f;

        /// <summary>
        /// World position of the snap target chosen by ComputeFocus; the settle step shifts the
        /// gallery so this point lands on centerPosition.
        /// </summary>
        private Vector3 clampedPosition;

        [SerializeField]
        private GalleryItems items;

        private GalleryItem focusedItem;
        private GalleryControlPanel controlPanel;

        private AvgVector3 averageDrag = new AvgVector3();

        private Vector3 dragSmoothVelocity = Vector3.zero;
        private Vector3 dragDelta = Vector3.zero;

        /// <summary>
        /// targetPosition is where drag and glide want the gallery; centerPosition is the start
        /// position captured in Awake, used as the focus point and as the home that Init returns
        /// to.
        /// </summary>
        private Vector3 targetPosition;
        private Vector3 centerPosition;

        private bool dragging = false;
        private bool wasInInertia;
        private float galleryWidth;
        public event Action OnMove;
        public event Action<GalleryItem> OnFocusChange;
        public event Action<bool> OnGalleryHitBorder;
        /// <summary>
        /// Set by the first border overshoot and cleared only by Init, so OnGalleryHitBorder fires
        /// at most once per Init.
        /// </summary>
        private bool borderTriggered;

        private void Awake()
        {
            targetPosition = transform.position;
            centerPosition = transform.position;
        }

        public void Init(GalleryControlPanel controlPanel, float galleryWidth)
        {
            transform.position = centerPosition;
            targetPosition = transform.position;
            borderTriggered = false;
            this.controlPanel = controlPanel;
            // The width is stored negated, and every range check and clamp below uses this stored
            // value.
            this.galleryWidth = -galleryWidth;
            wasInInertia = false;
            dragSmoothVelocity = dragDelta = Vector3.zero;
            averageDrag.Reset();
        }

        private void OnEnable()
        {
            // Wiring waits until Init has supplied a panel; the direct Update call refreshes focus
            // and position at once instead of a frame later.
            if (controlPanel)
            {
                WireControls();
                Update();
            }
        }

        private void OnDisable()
        {
            wasInInertia = false;
            dragSmoothVelocity = dragDelta = Vector3.zero;
            targetPosition = transform.position;
            averageDrag.Reset();
            if (controlPanel)
                UnwireControls();
        }

        private void WireControls()
        {
            // Removing first keeps repeated enables from subscribing the handlers twice; removing
            // a handler that is not subscribed does nothing.
            UnwireControls();
            controlPanel.OnBeginDragEvent += BeginDrag;
            controlPanel.OnEndDragEvent += EndDrag;
            controlPanel.OnDragEvent += Drag;
            controlPanel.OnTouch += Touch;
        }

        private void UnwireControls()
        {
            controlPanel.OnBeginDragEvent -= BeginDrag;
            controlPanel.OnEndDragEvent -= EndDrag;
            controlPanel.OnDragEvent -= Drag;
            controlPanel.OnTouch -= Touch;
        }

        private void BeginDrag()
        {
            dragging = true;
        }

        private void Touch()
        {
            // A press stops any glide and forgets the drag history, so the next release averages
            // only the new drag.
            StopAllCoroutines();
            dragDelta = Vector3.zero;
            averageDrag.Reset();
            wasInInertia = false;
        }

        public void Drag(Vector2 drag)
        {
            // A drag along screen x moves the gallery along -x, scaled by swipeSpeed, and the
            // drags add up until LateUpdate clears them.
            dragDelta += Vector3.left * drag.x * swipeSpeed;
        }

        public void EndDrag()
        {
            dragging = false;
            // The release speed is the mean of up to ten recent frame deltas, which evens out a
            // jerky last frame.
            dragDelta = averageDrag.Value;
            StartCoroutine(InertialCoroutine());
        }

        IEnumerator InertialCoroutine()
        {
            while (dragDelta.magnitude > dragFloorVelocity)
            {
                wasInInertia = true;
                // Friction shrinks the speed each fixed step: with dragFriction 0.9 and a 0.02 s
                // fixed step, the factor is 0.982. Clamp01 keeps a large friction from reversing
                // the direction.
                dragDelta *= Mathf.Clamp01(1 - dragFriction * Time.fixedDeltaTime);
                targetPosition += dragDelta;
                if (targetPosition.x < 0 || targetPosition.x > galleryWidth)
                {
                    // Outside the range the factor is applied ten more times, about 0.83 in the
                    // same example, so the glide dies quickly there.
                    dragDelta *= Mathf.Clamp01(Mathf.Pow(1 - dragFriction * Time.fixedDeltaTime, 10));
                }
                transform.position = targetPosition;
                yield return new WaitForFixedUpdate();
            }
        }

        public void DragTo(GalleryItem item, float time, Action callback)
        {
            // Input is unwired while the tween runs so drags cannot fight it, and is rewired in
            // OnComplete before the callback.
            UnwireControls();

            // The move brings the item onto centerPosition: from (0,0,0), with the center at
            // (0,0,0) and the item at (2,0,0), the gallery ends at (-2,0,0).
            transform.DOMove(transform.position + (centerPosition) - item.transform.position, time, false)
                .OnComplete(() => {
                    OnMove?.Invoke();
                    WireControls();
                    callback?.Invoke();
                });
        }

        public void PositionTo(GalleryItem item)
        {
            // Jumps without animation, using the item's local position, then updates focus right
            // away.
            transform.position = centerPosition - (item.transform.localPosition);
            ComputeFocus();
        }

        public void Update()
        {
            // Focus runs before Move, so the snap target Move uses comes from this frame's focus
            // pass.
            ComputeFocus();
            Move();
        }

        private void Move()
        {
            if (dragging)
            {
                targetPosition += dragDelta;
                averageDrag.Value = dragDelta;
                // While dragging, the position follows the input directly and is clamped on x
                // between -galleryOverflow and the stored width plus galleryOverflow. Each frame's
                // delta also feeds the average used on release.
                targetPosition.x = Mathf.Clamp(targetPosition.x, 0 - galleryOverflow, galleryWidth + galleryOverflow);
                transform.position = targetPosition;
            }
            else
            {
                if (targetPosition.x < -galleryOverflow * overflowPercentTrigger && OnGalleryHitBorder != null && !borderTriggered)
                {
                    borderTriggered = true;
                    OnGalleryHitBorder(false);
                }
                if (targetPosition.x > galleryWidth + galleryOverflow * overflowPercentTrigger && OnGalleryHitBorder != null && !borderTriggered)
                {
                    borderTriggered = true;
                    OnGalleryHitBorder(true);
                }
                // Settling starts only once the leftover speed is below dragFloorVelocity; it
                // eases the gallery so clampedPosition moves onto centerPosition over about
                // smoothTime seconds.
                if (dragDelta.magnitude < dragFloorVelocity)
                {
                    targetPosition = transform.position + (centerPosition) - clampedPosition;

                    transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref dragSmoothVelocity, smoothTime);
                }
            }
            OnMove?.Invoke();
        }

        private void ComputeFocus()
        {
            // The item nearest centerPosition becomes the focused item and, by default, the snap
            // target. If that item is farther from center than minDistanceToDrag times the length
            // of items.Offset, or a glide has run, and it lies on the side dragDelta points to,
            // the snap target moves to index i plus the sign of dragDelta.x, clamped to the list
            // ends. So nearest at index 3 with dragDelta.x > 0 snaps to index 4, while the last
            // index stays put.
            float distToNearestItem = Mathf.Infinity;
            float distToNearestSilouetteItem = Mathf.Infinity;
            GalleryItem potentialFocusedItem = null;
            for (int i = 0; i < items.Items.Count; i++)
            {
                GalleryItem item = items.Items[i];
                float dist;

                dist = (item.transform.position - centerPosition).magnitude;

                float futureDist = (item.transform.position - centerPosition + (targetPosition - transform.position)).magnitude;
                float dir = Vector3.Dot(item.transform.position - (centerPosition), dragDelta);

                if (dist < distToNearestItem)
                {
                    distToNearestItem = dist;
                    clampedPosition = item.transform.position;
                    if ((dist > items.Offset.magnitude * minDistanceToDrag) || wasInInertia)
                    {
                        if (dir > 0)
                        {
                            int prevItemIndex = i + (int)Mathf.Sign(dragDelta.x);
                            prevItemIndex = prevItemIndex >= 0 ? prevItemIndex : 0;
                            prevItemIndex = prevItemIndex <= items.Items.Count - 1 ? prevItemIndex : items.Items.Count - 1;
                            clampedPosition = items.Items[prevItemIndex].transform.position;
                        }
                    }
                    potentialFocusedItem = item;
                }
                if (futureDist < distToNearestSilouetteItem)
                {
                    distToNearestSilouetteItem = futureDist;
                }

            }

            // Focus changes only when the nearest item changes: the old one is unfocused before
            // the new one is focused and announced.
            if (focusedItem != potentialFocusedItem)
            {
                if (focusedItem)
                {
                    focusedItem.SetFocus(false);
                }
                if (potentialFocusedItem)
                {
                    potentialFocusedItem.SetFocus(true);
                    OnFocusChange?.Invoke(potentialFocusedItem);
                    focusedItem = potentialFocusedItem;
                }
            }
        }
        public void LateUpdate()
        {
            // LateUpdate runs after every Update, so clearing here leaves dragDelta holding only
            // the drag events of one frame; after release it is left alone for the glide.
            if (dragging)
            {
                dragDelta = Vector3.zero;
            }
        }
    }
}
