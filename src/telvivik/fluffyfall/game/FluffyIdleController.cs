/*
 * Brings the body and its bones to rest while enabled: FixedUpdate damps each rigidbody's velocity
 * toward zero over about timeToIdle seconds. Enabling either applies idleDrag to the body and
 * every bone or, if StopFluffy was called beforehand, freezes the body as kinematic with all
 * velocities zeroed and clears that request.
 */
using UnityEngine;
using System.Collections.Generic;

namespace telvivik.fluffyfall.game
{
    public class FluffyIdleController : MonoBehaviour
    {
        Rigidbody fluffyRgbd;
        Vector3 acceleration;
        Vector3[] bonesAcceleration;

        [SerializeField] float timeToIdle;

        [SerializeField] List<Rigidbody> bones;

        [SerializeField]
        [Range(0f, 10f)]
        public float idleDrag;

        bool willStop;

        private void Awake()
        {
            fluffyRgbd = GetComponent<Rigidbody>();
            // One damping velocity per bone, sized once here; if the bones list grows after Awake,
            // FixedUpdate indexes past the array.
            bonesAcceleration = new Vector3[bones.Count];
        }

        private void OnEnable()
        {
            if (willStop)
            {
                fluffyRgbd.isKinematic = true;
                fluffyRgbd.velocity = Vector3.zero;
                fluffyRgbd.angularVelocity = Vector3.zero;

                foreach (Rigidbody bone in bones)
                {
                    bone.velocity = Vector3.zero;
                    bone.angularVelocity = Vector3.zero;
                }

                willStop = false;
            }
            else
            {
                fluffyRgbd.drag = idleDrag;
                bones.ForEach(bone => bone.drag = idleDrag);
            }
        }

        private void OnDisable()
        {
        }

        private void FixedUpdate()
        {
            // The body and each bone keep their own damping velocity, so each one comes to rest
            // from its own speed.
            fluffyRgbd.velocity = Vector3.SmoothDamp(fluffyRgbd.velocity, Vector3.zero, ref acceleration, timeToIdle);

            var i = 0;
            foreach (Rigidbody bone in bones)
            {
                bone.velocity = Vector3.SmoothDamp(bone.velocity, Vector3.zero, ref bonesAcceleration[i], timeToIdle);
                i++;
            }
        }

        /// <summary>
        /// Takes effect only at the next OnEnable; an already enabled component keeps damping.
        /// </summary>
        public void StopFluffy()
        {
            willStop = true;
        }
    }
}
