/*
 * Spins an object under touch drags, with smoothing and a glide after release. Drag adds the
 * scaled drag to targetRotation, and while dragging, Update eases currentRotation toward it with
 * SmoothDamp. The object turns each frame by the SmoothDamp velocity, not by currentRotation.
 * EndDrag hands that velocity to a coroutine that decays it, Touch halts any glide, and OnDisable
 * clears the accumulated vectors.
 */
using System.Collections;
using UnityEngine;
using telvivik.fluffyfall.ui;

namespace telvivik.fluffyfall.gallery
{
    public class FluffyTouchOrbit : MonoBehaviour
    {
        private Vector3 currentRotation;
        private Vector3 targetRotation;
        private Vector3 rotationVel;

        private bool dragging;

        [SerializeField, Range(0, 1f)]
        private float dragInertia;

        [SerializeField, Range(0.1f, 10f)]
        public float rotationSensitivity = 0.5f;

        [SerializeField, Range(0f, 1f)]
        private float manualRotationSmooth = 0.1f;

        [SerializeField, Range(0, 90f)]
        private float limit = 0.35f;

        private void OnDisable()
        {
            currentRotation = targetRotation = rotationVel = Vector3.zero;
        }

        public void BeginDrag()
        {
            dragging = true;
        }

        public void Touch()
        {
            targetRotation = currentRotation;
            rotationVel = Vector3.zero;
            StopAllCoroutines();
        }

        public void Drag(Vector2 drag)
        {
            targetRotation += new Vector3(drag.x, drag.y, 0f) * rotationSensitivity;
            // Only the vertical part of the target is held within plus or minus limit: with limit
            // 0.35, a target y of 0.3 plus a drag adding 0.1 stays at 0.35. The horizontal part is
            // unbounded.
            targetRotation.y = targetRotation.y > limit ? limit : targetRotation.y;
            targetRotation.y = targetRotation.y < -limit ? -limit : targetRotation.y;
        }

        public void EndDrag()
        {
            dragging = false;
            StartCoroutine(InertialCoroutine());
        }

        IEnumerator InertialCoroutine()
        {
            // Each fixed step scales the velocity by dragInertia, so with the default of 0 it is
            // zeroed at once and the glide ends on the next check. The vertical part is dropped
            // after the first step, leaving only horizontal spin to fade.
            while (rotationVel.sqrMagnitude > float.Epsilon)
            {
                rotationVel *= dragInertia;
                targetRotation += rotationVel * Time.fixedDeltaTime;
                rotationVel.y = 0f;
                yield return new WaitForFixedUpdate();
            }
        }

        private void Update()
        {
            if (dragging)
                currentRotation = Vector3.SmoothDamp(currentRotation, targetRotation, ref rotationVel, manualRotationSmooth);

            // Vertical velocity pitches around world right and horizontal velocity yaws around the
            // object's own up, both scaled by frame time.
            transform.Rotate(-rotationVel.y * Time.deltaTime * Vector3.right, Space.World);
            transform.Rotate(-rotationVel.x * Time.deltaTime * Vector3.up, Space.Self);
        }
    }
}
