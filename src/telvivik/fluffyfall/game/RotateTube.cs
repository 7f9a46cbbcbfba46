/*
 * When popped and the gameplay enables tube rotation, spins the object about the world up axis
 * every frame in a random direction until depop stops the coroutine.
 */
using System.Collections;
using UnityEngine;

namespace telvivik.fluffyfall.game
{
    public class RotateTube : TubeElement
    {
        public override void OnPop()
        {
            if (GameManager.Instance.CurrentGameplay.rotateTubes)
            {
                int direction = (Random.value > 0.5) ? -1 : 1;
                float rotationSpeed = GameManager.Instance.CurrentGameplay.tubesRotationSpeed;
                // The speed varies by up to 20 percent either way: a tubesRotationSpeed of 100
                // gives a value between 80 and 120 degrees per second.
                rotationSpeed = Random.Range(rotationSpeed * 0.8f, rotationSpeed * 1.2f);
                StartCoroutine(RotateCoroutine(rotationSpeed * direction));
            }
        }

        private IEnumerator RotateCoroutine(float rotationSpeed)
        {
            while (true)
            {
                transform.Rotate(Vector3.up * rotationSpeed * Time.deltaTime, Space.World);
                yield return true;
            }
        }
    
        public override void OnDepop()
        {
            StopAllCoroutines();
        }
    }
}
