/*
 * Switches a fluffy between an idle state and a controlled state, enabling one child controller at
 * a time, and turns obstacle collisions into death or freeze reactions. Entering Controlled keeps
 * the rigidbody kinematic for three fixed steps, then subscribes to the game controller's
 * collision and hit events; leaving Controlled unsubscribes them. While controlled, each frame
 * splits the movement since the last frame into a fall part and a horizontal part. A deadly
 * collision plays an appearance effect whose callback raises OnFluffyDeath, while Ice only raises
 * OnIceCollision.
 */
using System.Collections;
using UnityEngine;
using quarefen.core;

namespace telvivik.fluffyfall.game{
    public class FluffyManager : StateMachine<FluffyState> {
        private FluffyGameController gameController;
        private FluffyIdleController idleController;
        private FluffyAppearanceController appearance;
        private Vector3 lastPos;

        public FluffyAppearanceController Appearance{
            get{
                return appearance;
            }
        }

        #region Awake/Start/Update
        private void Awake() {
            gameController = GetComponentInChildren<FluffyGameController>();
            idleController = GetComponentInChildren<FluffyIdleController>();
            appearance = GetComponent<FluffyAppearanceController>();

            // Both controllers start disabled, and entering a state enables the matching one.
            idleController.enabled = false;
            gameController.enabled = false;
            
        }

        #endregion

        #region Deltas
        public Vector3 DeltaPosition { get; private set; }

        public Vector3 FallDeltaPosition { get; private set; }

        public Vector3 HorizontalDeltaPosition { get; private set; }

        public bool HasMoved {
            get {
                return gameController.HasMoved;
            }
        }
        #endregion

        #region States


        public void SetIdle() {
            SetState(FluffyState.Idle);
        }

        private void Idle_EnterState() {
            FallDeltaPosition = Vector3.zero;
            DeltaPosition = Vector3.zero;
            HorizontalDeltaPosition = Vector3.zero;

            // This is taken so the first controlled delta measures from the idle position.
            lastPos = transform.position;
            idleController.enabled = true;
        }



        private void Idle_ExitState() {
            idleController.enabled = false;
        }

        public void ResetFluffy() {
            ResetPosition();
            ResetRotation();
            ResetAppearance();
        }


        public void SetControlled() {
            SetState(FluffyState.Controlled);
        }

        private IEnumerator Controlled_EnterState() {
            var rb = GetComponent<Rigidbody>();
            rb.isKinematic = true;
            gameController.Init();
            gameController.enabled = true;

            // Three fixed steps pass with the body kinematic before physics resumes and before
            // collisions are listened to, so no collision in that window triggers a reaction.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            rb.isKinematic = false;
            // These subscriptions pair with the removals in Controlled_ExitState, so repeated
            // entries do not stack handlers.
            gameController.OnCollideObstacle += OnControllerCollideObstacle;

            gameController.OnHitObstacle += OnControllerHitObstacle;
            
        }

        #endregion

        private void ResetPosition() {
            transform.localPosition = Vector3.zero;
            // This is taken again so the next delta does not count the reset as motion.
            lastPos = transform.position;

        }

        public void ResetRotation() {
            transform.localRotation = Quaternion.identity;
        }

        public void ResetAppearance() {
            appearance.ResetEffects();
            appearance.ResetFace();
        }

        public void UnPauseControl() {
            // Re-initialises the game controller without changing state.
            gameController.Init();
        }

        public void SetFallSpeed(float v) {
            gameController.fallSpeed = v;
        }

        #region EventsReaction

        public event System.Action<ObstacleType> OnFluffyDeath;

        private void OnControllerCollideObstacle(ObstacleType obstacleType) {
            // Fire and Lava burn without calling StopFluffy, while Laser, Saw and Obstacle also
            // call StopFluffy. Each of these cases switches to Idle at once, and the death event
            // waits for the effect's callback.
            switch (obstacleType) {
                case ObstacleType.Fire:
                    appearance.Burn(() => {
                        Death(obstacleType);
                    });
                    SetState(FluffyState.Idle);
                    break;
                case ObstacleType.Laser:
                    appearance.Laserized(() => {
                        Death(obstacleType);
                    });
                    idleController.StopFluffy();
                    SetState(FluffyState.Idle);
                    break;
                case ObstacleType.Saw:
                    appearance.Sawed(() => {
                        Death(obstacleType);
                    });
                    idleController.StopFluffy();
                    SetState(FluffyState.Idle);
                    break;
                case ObstacleType.Ice:
                    // Ice does not kill: the state stays Controlled and listeners are told through
                    // OnIceCollision.
                    appearance.FrozenHit();
                    if(OnIceCollision!=null)
                        OnIceCollision();
                    break;
                case ObstacleType.Lava:
                    appearance.Burn(() => {
                        Death(obstacleType);
                    });
                    SetState(FluffyState.Idle);
                    break;
                case ObstacleType.Obstacle:
                    appearance.Death(() => { Death(obstacleType); });
                    idleController.StopFluffy();
                    SetState(FluffyState.Idle);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This runs from an appearance effect's callback, so the death sound and OnFluffyDeath
        /// come after the effect.
        /// </summary>
        private void Death(ObstacleType obstacleType) {
            gameController.DeathSound();
            if (OnFluffyDeath != null)
                OnFluffyDeath(obstacleType);
        }

        private void OnControllerHitObstacle() {
            appearance.Hit();
        }

        public event System.Action OnIceCollision;

        #region Updates


        private void Controlled_Update() {

            DeltaPosition = transform.position - lastPos;
            // For example, a delta of (1, -4, 2) gives FallDeltaPosition (0, -4, 0) and
            // HorizontalDeltaPosition (1, 0, 2).
            FallDeltaPosition = Vector3.Project(DeltaPosition, Vector3.up);
            HorizontalDeltaPosition = Vector3.ProjectOnPlane(DeltaPosition, Vector3.up);
            lastPos = transform.position;
        }
        #endregion
        private void Controlled_ExitState() {
            gameController.enabled = false;
            gameController.OnCollideObstacle -= OnControllerCollideObstacle;
            gameController.OnHitObstacle -= OnControllerHitObstacle;

        }

        #endregion

        public void ResetPhysics() {
            gameController.ResetPhysics();
        }
    }
}
