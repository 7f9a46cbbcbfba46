/*
 * Moves a rig that follows a target from above with smoothing, and aims and shakes a child camera.
 * Awake caches the child camera and its starting field of view, then ResetPosition snaps the rig
 * to distance units above the target; outside play mode, LateUpdate repeats that snap every frame.
 * In play, LateUpdate damps a smoothed point toward the target, moves the rig by that point's
 * frame delta, applies any shake to the camera's local position and then aims it. ShakeCam only
 * raises a flag, and the next LateUpdate starts the timer that clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace telvivik.fluffyfall.game{

    [ExecuteInEditMode]
    public class CameraFollow : MonoBehaviour {
        [SerializeField]
        private Transform target;

        [Range(0, 40)]
        [SerializeField]
        private float distance = 10.0f;



        private Vector3 smoothTarget;
        private Camera gameCam;
        private Transform pivotCam;
        private Vector3 lastTargetPos;
        private Vector3 targetVel;
        [SerializeField]
        private float smoothTime;

        [Header("Rotation Effect")]
        [Range(0,1)]
        [SerializeField]
        private float rotationDistance = 0.5f;

        
        [SerializeField]
        private float amplitude = 1.0f;

        public Camera Camera{
            get{
                return gameCam;
            }
        }

        void Awake() {
            gameCam = GetComponentInChildren<Camera>();
            pivotCam = gameCam.transform;
            // The field of view is captured before ResetPosition, which restores the field of view
            // from it.
            initialFov = gameCam.fieldOfView;
            ResetPosition();
        }

        public void Disable() {
            gameCam.enabled = false;
        }

        public void Enable() {
            gameCam.enabled = true;
        }

        public void ResetPosition() {
            // Clears DOTween's tweens, such as one started by FovTo, so they do not overwrite the
            // values restored here.
            DOTween.Clear();
            if (Application.isPlaying) {
                gameCam.fieldOfView = initialFov;
            }
            transform.position = target.position + distance * Vector3.up;
            lastTargetPos = target.position;
            smoothTarget = target.position;
            cameraTargetPos = transform.position;
        }

        private Vector3 cameraTargetPos;
        private float initialFov;
        private bool camShaking = false;
        void LateUpdate() {
            if(!Application.isPlaying) {
                ResetPosition();
                return;
            }
            
            smoothTarget = Vector3.SmoothDamp(smoothTarget, target.transform.position, ref targetVel, smoothTime);

            var deltatarget = smoothTarget - lastTargetPos;
            lastTargetPos = smoothTarget;
            // Horizontal motion is scaled by amplitude while vertical motion passes unchanged:
            // with amplitude 0.5, a smoothed step of (2, -3, 0) moves the rig by (1, -3, 0).
            deltatarget = new Vector3(deltatarget.x*amplitude,deltatarget.y,deltatarget.z*amplitude);
            cameraTargetPos += deltatarget;

            transform.position =  cameraTargetPos;

            #region Shake/Shack management
            if (camShaking)
            {
                if (canShake)
                {
                    StartCoroutine(shakeStopCoroutine());
                    // Clearing this starts the timer once per shake; until the timer ends,
                    // ShakeCam returns early.
                    canShake = false;
                }

                var circleDis = Random.insideUnitSphere;
                // Offsets x and z, each within plus or minus shakeIntensity and taken from two
                // separate samples, with no vertical offset.
                Vector3 randomPos = new Vector3(circleDis.x*shakeIntensity,0,Random.insideUnitSphere.z*shakeIntensity);
                pivotCam.transform.localPosition = randomPos;
            }
            else
                pivotCam.transform.localPosition = Vector3.zero ;
            #endregion


            // Aims at the camera's horizontal position scaled toward the world origin by
            // rotationDistance, at the smoothed target's height.
            var targetPoint = Vector3.ProjectOnPlane(pivotCam.transform.position, Vector3.up)*rotationDistance + Vector3.up * smoothTarget.y;

            pivotCam.transform.LookAt(targetPoint, Vector3.forward);
        }

        #region Shack/Shake

        [Space]
        [Header("Shaking management")]
        [SerializeField]
        [Range(0,2)]
        private float shakingTime = 0.5f;

        [SerializeField]
        [Range(0, 2)]
        private float shakeIntensity = 1f;
        private bool canShake = true;

        private void OnDrawGizmos() {
            Gizmos.DrawSphere(smoothTarget, 1.0f);
        }

        public void FovTo(float value,float time){
            gameCam.DOFieldOfView(value, time);
        }

        IEnumerator shakeStopCoroutine(){
            yield return new WaitForSeconds(shakingTime);
            camShaking = false;
            canShake = true;
        }

        public void ShakeCam(){
            if (!canShake)
                return;
            camShaking = true;
        }
        #endregion
    }
}
