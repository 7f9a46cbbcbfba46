/*
 * Keeps an object turning its gaze toward random directions. Rotate picks a target and eases the
 * facing toward it frame by frame. Once the facing is within 5 degrees, Rotate starts itself
 * again, so the wandering lasts as long as the component is enabled. OnDisable stops the loop
 * along with every coroutine it has chained.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace telvivik.fluffyfall.gallery
{
    public class FluffyLookAt : MonoBehaviour
    {
        private Vector3 lookTarget;

        [SerializeField, Range(0, 180f)]
        private float rotationAnimAmplitude = 60f;

        [SerializeField, Range(0, 15f)]
        private float rotationAnimSmooth = 2.5f;

        private void OnEnable()
        {
            StartCoroutine(Rotate());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator Rotate()
        {
            // A fresh target each round; vel restarts at zero so the new ease does not inherit the
            // previous one's speed.
            lookTarget = GetTarget();
            Vector3 vel = Vector3.zero;
            while (Vector3.Angle(transform.forward, lookTarget) > 5f)
            {
                // A point 15 units ahead is eased toward the target point at the same depth, and
                // the object is turned to face the eased point; rotationAnimSmooth is the
                // SmoothDamp time, so larger values turn more slowly.
                Vector3 forward = transform.position + transform.forward * 15f;
                forward = Vector3.SmoothDamp(forward, transform.position + lookTarget, ref vel, rotationAnimSmooth);
                transform.rotation = Quaternion.LookRotation(forward - transform.position, Vector3.up);
                yield return new WaitForEndOfFrame();
            }
            StartCoroutine(Rotate());
        }

        private Vector3 GetTarget()
        {
            float y = Random.Range(-rotationAnimAmplitude, rotationAnimAmplitude);
            float x = Random.Range(-rotationAnimAmplitude, rotationAnimAmplitude);
            // The result is a direction in world axes. With amplitude 60, y = 30 and x = -20 give
            // (20, 30, 15), since Vector3.left times -20 is +20 on x.
            return Vector3.up * y + Vector3.left * x + Vector3.forward * 15f;
        }
    }
}
