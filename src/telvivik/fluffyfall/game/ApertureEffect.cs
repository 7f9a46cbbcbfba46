/*
 * Turns each object in points toward a closed pose as the Fluffy object gets nearer. Once popped,
 * a per-frame coroutine maps the distance to the Fluffy onto a 0 to 1 slider and sets every
 * point's angle from it, until depop stops the coroutine. In the editor outside play mode, Update
 * previews the pose from the inspector slider instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace telvivik.fluffyfall.game
{
    [ExecuteInEditMode]
    public class ApertureEffect : TubeElement
    {
        private float activationDistance;
        private float activatedDistance;
        public GameObject[] points;

        [SerializeField, Range(0, 1)]
        private float editorSlider;
        
        private float slider = 0;
    
        public override void OnPop()
        {
            activationDistance = GameManager.Instance.CurrentGameplay.irisStartClosureDistance;
            activatedDistance = GameManager.Instance.CurrentGameplay.irisEndClosureDistance;

            StartCoroutine(PopedUpdate());
        }

        public override void OnDepop()
        {
            StopAllCoroutines();
        }


        public void Update()
        {
            if (!Application.isPlaying)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    points[i].transform.localEulerAngles = new Vector3(0, Mathf.Lerp(-25, -75, editorSlider), 5.0f);
                }
            }
        }
    
        private IEnumerator PopedUpdate()
        {
            while (true)
            {
                float distance = (this.transform.position - GameManager.Instance.Fluffy.transform.position).magnitude;
                // With activatedDistance below activationDistance, the two clamps keep the target
                // at 0 at or beyond activationDistance and at 1 at or inside activatedDistance.
                distance = (distance > activationDistance) ? activationDistance : distance;
                distance = (distance < activatedDistance) ? activatedDistance : distance;
                // With activation 20 and activated 5, a distance of 12.5 gives a target of 1 -
                // 7.5/15 = 0.5, so the pieces head toward Mathf.Lerp(-30, -72, 0.5) = -51 degrees.
                // Each frame slider covers a deltaTime*10 share of the gap, and it is not reset on
                // pop.
                slider = Mathf.Lerp(slider,  1 - (distance - activatedDistance)/(activationDistance - activatedDistance), Time.deltaTime * 10);
            
                for (int i = 0; i < points.Length; i++)
                {
                    points[i].transform.localEulerAngles = new Vector3(0, Mathf.Lerp(-30, -72, slider), 1.0f);
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
