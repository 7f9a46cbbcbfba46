/*
 * Switches a fire effect on and off by distance. After pop, a per-frame coroutine compares the
 * distance to the Fluffy object with fireOnDistance. Only when the state changes does it enable
 * the BoxCollider and play the child particle systems, or disable the collider and stop them.
 * Depop ends the coroutine without resetting triggered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.game
{
    public class Fire : TubeElement
    {
        private float activationDistance;
        private List<ParticleSystem> particles;
        private FluffyManager fluffy;
        private Collider boxCollider;

        private bool triggered = false;

        void Start()
        {
            particles = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
            boxCollider = GetComponent<BoxCollider>();
            // The particles start paused, so nothing shows until the Fluffy first comes within
            // range.
            particles.ForEach(p => p.Pause());
        }
    
        public override void OnPop()
        {
            activationDistance = GameManager.Instance.CurrentGameplay.fireOnDistance;
            fluffy = GameManager.Instance.Fluffy;
        
            StartCoroutine(PopedUpdate());
        }

        public override void OnDepop()
        {
            StopAllCoroutines();
        }
    
        private IEnumerator PopedUpdate()
        {
            while (true)
            {
                if ((this.transform.position - fluffy.transform.position).magnitude < activationDistance)
                {
                    // The triggered flag makes the collider and particle calls happen once per
                    // crossing of the threshold rather than every frame. A distance exactly equal
                    // to activationDistance counts as out of range.
                    if (!triggered)
                    {
                        triggered = true;
                        boxCollider.enabled = true;
                        particles.ForEach(p => p.Play());
                    }
                }
                else
                {
                    if (triggered)
                    {
                        triggered = false;
                        boxCollider.enabled = false;
                        particles.ForEach(p => p.Stop());
                    }
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
