/*
 * Drives the falling character's body. Update reads pointer or gyroscope input into mousePos and
 * mouseVelocity and reports rotation to missions. FixedUpdate then turns that input into rigidbody
 * velocity, adds noise torque and checks for hazards. The control type in the saved settings picks
 * which input method and which movement method run. Input summed in Update is marked consumed by
 * the physics step, so the next Update starts a fresh sum. Hazards come from a downward raycast,
 * from bone collisions forwarded by BoneColliderHandler and from trigger entries; all are reported
 * through OnCollideObstacle, while OnHitObstacle marks plain hits once per cooldown.
 */
using DG.Tweening;
using quarefen.tools.editortools;
using telvivik.fluffyfall.skins;
using System;
using System.Collections;
using System.Collections.Generic;
using quarefen.tools;
using quarefen.core;
using UnityEngine;
using UnityEngine.EventSystems;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;

namespace telvivik.fluffyfall.game
{
    public class FluffyGameController : MonoBehaviour
    {
        /// <summary>
        /// Horizontal radius in local units at and beyond which CheckFluffyIsInTubeRange reports an
        /// obstacle collision on every physics step.
        /// </summary>
        private static float TUBE_RANGE = 15f;

		FluffyAppearanceController appearance;
    	Rigidbody fluffyRgbd;

        Quaternion lastRotation;
        Vector3 lastMousePos;
        Vector3 mousePos;

        /// <summary>
        /// Downward speed input: classic control sets a vertical velocity of fallSpeed * 0.02 and
        /// gyro control fallSpeed * Time.fixedDeltaTime, so fallSpeed 100 with a 0.02 s step gives
        /// 2 units per second down in both.
        /// </summary>
        [HideInInspector] public float fallSpeed = 0f;

        [Header("Controls")]
        [Space]
        [Range(0,10)] [SerializeField] float sensivity = 1f;

        [SerializeField] bool smoothMouse = false;

        Vector3 randomDirection;
        float randomStart;

        [Space]
        [SerializeField] bool smoothWithDamp;

        [ActivatedBy("smoothWithDamp")]
        [Range(0f, 0.1f)]
        [SerializeField] float velocitySmoothTime;

        [Space]
        [SerializeField] bool smoothWithLerp;

        [ActivatedBy("smoothWithLerp")]
        [Range(0f, 40f)]
        [SerializeField] float mouseSmoothTime;

        /// <summary>
        /// Cleared on enable and set by a press that starts off UI in classic mode or by any gyro
        /// update; until then AutomaticRotateFluffy adds no torque.
        /// </summary>
        public bool HasMoved { get; private set; }

        [Header("Physics")]
        [Space]
        Vector3 computedDelta;
        Vector3 acceleration;
        Vector3 bounceVelocity;
        [SerializeField]
        [Range(0, 3)]
        float collisionDistance = 2;

        [Header("Force propagation")]
        [Space]
        [SerializeField]
        [Range(0, 100)]
        float boneVelAttenuation = 0.5f;

        [SerializeField]
        List<Rigidbody> bones;
        /// <summary>
        /// Holds each bone's local Euler angles in the same order as bones, so InternalResetPhysics
        /// can restore them by index.
        /// </summary>
        public List<Vector3> bonesInitialRotation;

        /// <summary>
        /// Cleared when a plain hit is handled and set again by resetTriggerCollision after
        /// coolDownTime, so hit sound, particles and OnHitObstacle fire at most once per cooldown.
        /// </summary>
        bool canTriggerCollision = true;

        /// <summary>
        /// Reset is only requested here and carried out at the start of the next FixedUpdate, so
        /// velocities and bone poses are written inside the physics step.
        /// </summary>
        private bool resetPhysics;

        [Header("Collsision Fx")]
        [Space]
        [SerializeField] float coolDownTime = 0.25f;

        [SerializeField] ParticleSystem collisionFxTemplate;

        ParticleSystem collisionFxInstance;
        AudioSource collisionAudio;

        [SerializeField] private ParticleSystem coinFX;
        [SerializeField] private AudioSource coinAudio;

        [Header("Sound")]
        [Space]
        AudioSource fluffySource;

        [SerializeField] List<AudioClip> fluffyHitSounds;
        [SerializeField] List<AudioClip> fluffyDeathSounds;

        [Header("Gyro")]
        [SerializeField]
        float InitialPitch;

        [SerializeField]
        AnimationCurve accelerometerSensitivity;

        [SerializeField]
        Transform PhoneOrientationHandler;

        [SerializeField]
        Transform PhoneOrientationFilterHandler;

        // Services
        SaveService saveService;

        public event Action<ObstacleType> OnCollideObstacle;
        public event Action OnHitObstacle;

        private bool canControl = false;

        private float timeSinceConsumed = 0;
        private bool inputConsumed = false;
        private Vector3 smoothedMousePos = new Vector3();
        private Vector3 smoothedMousePosVelocity = new Vector3();

        /// <summary>
        /// Sum of per-frame pointer velocities since the last physics step, clamped to magnitude
        /// 200 and used directly as the body's horizontal velocity.
        /// </summary>
        private Vector3 mouseVelocity = new Vector3();

        private enum CollisionObstacleResult
        {
            SAW = 0,
            OBSTACLE = 1,
            NONE = 2,
        }

        private void Awake()
        {
            fluffyRgbd = GetComponent<Rigidbody>();
            fluffySource = GetComponent<AudioSource>();
            appearance = GetComponent<FluffyAppearanceController>();
            
            saveService = Services.GetService<SaveService>();

            // Clearing first drops any serialized entries, so entry i always belongs to bones[i].
            bonesInitialRotation.Clear();
            foreach(Rigidbody bone in bones) {
                bonesInitialRotation.Add(bone.gameObject.transform.localEulerAngles);
            }
        }

        /// <summary>
        /// Creates the collision particle instance once and reuses it on later calls. It must run
        /// before the first plain hit, because PopHitParticle uses collisionFxInstance and
        /// collisionAudio, and the template needs an AudioSource.
        /// </summary>
        public void Init()
        {
            if (!collisionFxInstance)
            {
                collisionFxInstance = Instantiate(collisionFxTemplate);
                collisionFxInstance.Stop();

                collisionAudio = collisionFxInstance.GetComponent<AudioSource>();
                collisionAudio.Stop();
            }
        }

        void OnEnable()
        {
            HasMoved = false;
            // Takes the phone's current pitch as neutral, so UpdateGyroControls reports pitch
            // relative to how the device was held when this component was enabled.
            if (saveService.Global.content.settings.ControlType == Settings.Control.gyroscope) InitialPitch = ComputeInitialPitch();

            resetPhysics = true;


                // Each bone needs a BoneColliderHandler; OnDisable removes the same handler, so
                // repeated enable and disable cycles do not stack subscriptions.
                BoneColliderHandler boneHandler;
                foreach ( Rigidbody bone in bones) {
                    boneHandler = bone.GetComponent<BoneColliderHandler>();
                    boneHandler.OnBoneCollided += OnBoneCollided;
                }

                // Random offset into the noise field, giving each enable a different tumble path.
                randomStart = UnityEngine.Random.Range(0, 10000);

        }

        public void ResetPhysics()
        {
            resetPhysics = true;
        }

        /// <summary>
        /// Zeroes body and bone motion and returns bones to zero local position with their Awake
        /// rotations. Re-anchoring lastMousePos and smoothedMousePos at the current pointer,
        /// divided by screen height, makes the next deltas start from where the pointer is now.
        /// </summary>
        void InternalResetPhysics()
        {
            resetPhysics = false;
            fluffyRgbd.drag = 0;
            fluffyRgbd.velocity = Vector3.zero;
            fluffyRgbd.angularVelocity = Vector3.zero;
            fluffyRgbd.ResetInertiaTensor();
            lastMousePos = new Vector3(Input.mousePosition.x, 0f, Input.mousePosition.y) / Screen.height;
            smoothedMousePos = lastMousePos;

            var i = 0;
            foreach ( Rigidbody bone in bones ) {
                bone.drag = 0.05f;
                bone.transform.localPosition = Vector3.zero;
                bone.transform.localEulerAngles = bonesInitialRotation[i];
                bone.velocity = Vector3.zero;
                bone.angularVelocity = Vector3.zero;
                bone.ResetInertiaTensor();
                i++;
            }
        }

        public void OnDisable()
        {

                BoneColliderHandler boneHandler;
                foreach ( Rigidbody bone in bones) {
                    boneHandler = bone.GetComponent<BoneColliderHandler>();
                    boneHandler.OnBoneCollided -= OnBoneCollided;
                }

        }

        /// <summary>
        /// Int Random.Range excludes its upper bound, so any index from 0 to Count - 1 can play; an
        /// empty list makes the indexing throw.
        /// </summary>
        void PlayHitSound()
        {
            int clipIndex = UnityEngine.Random.Range(0, fluffyHitSounds.Count);
            fluffySource.clip = fluffyHitSounds[clipIndex];
            fluffySource.Play();
        }

        public void DeathSound()
        {
            int clipIndex = UnityEngine.Random.Range(0, fluffyDeathSounds.Count);
            fluffySource.clip = fluffyDeathSounds[clipIndex];
            fluffySource.Play();
        }

        /// <summary>
        /// Input is gathered once per rendered frame, while FixedUpdate applies it at the physics
        /// rate.
        /// </summary>
        void Update()
        {
            if (saveService.Global.content.settings.ControlType == Settings.Control.gyroscope) UpdateGyroControls();
            else UpdateClassicControls();
            UpdateRotation();
        }

        void UpdateRotation()
        {
            float difference = Quaternion.Angle(transform.rotation, lastRotation);
            MissionsAndAchievementsManager.Instance.OnFluffyRotation(Mathf.Abs(difference));
            lastRotation = transform.rotation;
        }


        /// <summary>
        /// The reset runs first so the movement method writes velocity onto a cleared body; that
        /// method also marks the input as consumed.
        /// </summary>
        void FixedUpdate()
        {
            if (resetPhysics)
            {
                InternalResetPhysics();
            }

            if (saveService.Global.content.settings.ControlType == Settings.Control.gyroscope) MoveFluffyWithGyroControls();
            else MoveFluffyWithClassicControls();
            CheckRaycastCollisions();
            CheckFluffyIsInTubeRange();

            AutomaticRotateFluffy();
        }

        /// <summary>
        /// Samples Perlin noise along the fall height plus randomStart, each axis from a different
        /// offset pair, so the axes vary independently. Subtracting 0.5 centres each component near
        /// zero before it is scaled by 6 into local torque.
        /// </summary>
        void AutomaticRotateFluffy() {
            if (HasMoved) {
                var pos = transform.position.y + randomStart;

                randomDirection = new Vector3(
                    Mathf.PerlinNoise(pos / 50f, (pos + 100) / 50f) - 0.5f,
                    Mathf.PerlinNoise((pos + 200) / 50f, (pos + 300) / 50f) - 0.5f,
                    Mathf.PerlinNoise((pos + 400) / 50f, (pos + 500) / 50f) - 0.5f);

                fluffyRgbd.AddRelativeTorque(randomDirection * 6);
            }
        }
		
        /// <summary>
        /// Pointer positions are mapped onto the x/z plane and divided by screen height. For
        /// example, 96 px on a 1920 px screen is 0.05; with sensivity 1 that becomes 0.05 * 50 =
        /// 2.5, and at Time.deltaTime 0.02 it adds 125 to mouseVelocity.
        /// </summary>
        void UpdateClassicControls()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A press that starts over UI gives no control for the rest of that press.
                if (IsPointerOverUIObject())
                {
                    canControl = false;
                }
                else
                {
                    canControl = true;
                    HasMoved = true;
                    lastMousePos = new Vector3(Input.mousePosition.x, 0f, Input.mousePosition.y) / Screen.height;
                    smoothedMousePos = lastMousePos;
                }
            }

            if (Input.GetMouseButton(0) && canControl)
            {
                mousePos = new Vector3(Input.mousePosition.x, 0f, Input.mousePosition.y) / Screen.height;

                // Lerp and SmoothDamp can both be on, in which case SmoothDamp works on the
                // already lerped value.
                if (smoothWithLerp) smoothedMousePos = Vector3.Lerp(smoothedMousePos, mousePos, Time.fixedDeltaTime * mouseSmoothTime);
                if (smoothWithDamp) smoothedMousePos = Vector3.SmoothDamp(smoothedMousePos, mousePos, ref smoothedMousePosVelocity, velocitySmoothTime);
            }

            // The first Update after a physics step discards the velocity that step used, so
            // mouseVelocity sums only the frames since then.
            if (inputConsumed)
            {
                inputConsumed = false;
                computedDelta = Vector3.zero;
                mouseVelocity = Vector3.zero;
            }

            // With the button up, neither mousePos nor smoothedMousePos changes, so delta becomes
            // zero and the velocity returns to zero after the next consumption.
            Vector3 delta = smoothMouse ? smoothedMousePos - lastMousePos : mousePos - lastMousePos;
            if (appearance.Skin.HasAttribute(skins.Attribute.drunk))
            {
                delta *= -1f;
            }
            lastMousePos = smoothMouse ? smoothedMousePos : mousePos;

            delta *= sensivity * 50f;
            computedDelta += delta;
            mouseVelocity += delta / Time.deltaTime;
            mouseVelocity = Vector3.ClampMagnitude(mouseVelocity, 200f);
        }

        /// <summary>
        /// Input is marked consumed before the NaN check, so even a skipped step makes the next
        /// Update zero the velocity. NaN can come from 0/0 when Time.deltaTime is zero.
        /// </summary>
        void MoveFluffyWithClassicControls()
        {
            inputConsumed = true;

            if (float.IsNaN(mouseVelocity.x) || float.IsNaN(mouseVelocity.y) || float.IsNaN(mouseVelocity.z))
            {
                return;
            }

            // At fixedDeltaTime 0.02 the lerp factor is 0.2, so 80% of the bounce velocity remains
            // after each step.
            bounceVelocity = Vector3.Lerp(bounceVelocity, Vector3.zero, Time.fixedDeltaTime * 10f);
            // Horizontal velocity is assigned, not added, so pointer input alone sets sideways
            // motion; vertical motion comes only from fallSpeed.
            fluffyRgbd.velocity = new Vector3(mouseVelocity.x, -fallSpeed * 0.02f, mouseVelocity.z);

            if (appearance.Skin.HasAttribute(skins.Attribute.bouncing))
            {
                fluffyRgbd.velocity = fluffyRgbd.velocity + bounceVelocity;
            }

            foreach (Rigidbody bone in bones)
            {
                // Bones get acceleration proportional to pointer velocity, scaled by the step
                // length and boneVelAttenuation, so limbs trail the body's motion.
                bone.AddForce(mouseVelocity * Time.fixedDeltaTime * boneVelAttenuation, ForceMode.Acceleration);
            }
        }

        /// <summary>
        /// Removes heading first: yaw comes from the device's forward vector flattened onto the
        /// horizontal plane, with its sign taken from x. Roll and pitch are the angles of the
        /// device's up vector against the filter's up vector, within planes across the filter's
        /// right and forward axes. Each angle is scaled by the projection length and signed by a
        /// dot product, then divided by 90, so a 45° roll gives 0.5.
        /// </summary>
        void UpdateGyroControls()
        {
            PhoneOrientationHandler.rotation = GyroToUnity(Input.gyro.attitude);

            Vector3 flatForward = Vector3.ProjectOnPlane(PhoneOrientationHandler.transform.forward, Vector3.up);
            float yaw = Vector3.Angle(flatForward, Vector3.forward);
            if (flatForward.x < 0f) yaw = -yaw;

            PhoneOrientationFilterHandler.transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            Vector3 rollUp = Vector3.ProjectOnPlane(PhoneOrientationHandler.transform.up, PhoneOrientationFilterHandler.transform.right);
            Vector3 pitchUp = Vector3.ProjectOnPlane(PhoneOrientationHandler.transform.up, PhoneOrientationFilterHandler.transform.forward);

            float roll = Vector3.Angle(rollUp, PhoneOrientationFilterHandler.transform.up);
            roll *= rollUp.magnitude;
            float pitch = Vector3.Angle(pitchUp, PhoneOrientationFilterHandler.transform.up);
            pitch *= pitchUp.magnitude;

            if (Vector3.Dot(rollUp, PhoneOrientationFilterHandler.transform.forward) > 0f) roll = -roll;
            if (Vector3.Dot(pitchUp, PhoneOrientationFilterHandler.transform.right) < 0f) pitch = -pitch;

            // Subtracts the pitch captured on enable; for example, a device held at the same 30°
            // it was enabled at reads 0.
            pitch -= InitialPitch;

            HasMoved = true;
            mousePos = new Vector3(roll / 90f, 0f, pitch / 90f);
        }

        /// <summary>
        /// The return value of SmoothDamp is not used; only its ref velocity output is kept, seeded
        /// with the fall velocity and damped toward target over 0.05 s. Target keeps the current
        /// height, so the x and z of that velocity steer sideways while y comes from the fall. The
        /// curve scales each axis by its own evaluated value.
        /// </summary>
        void MoveFluffyWithGyroControls()
        {
            float targetX = mousePos.x * accelerometerSensitivity.Evaluate(mousePos.x);
            Vector3 target = new Vector3(targetX, transform.localPosition.y, mousePos.z * accelerometerSensitivity.Evaluate(mousePos.z));

            Vector3 fallVelocity = Vector3.down * fallSpeed * Time.fixedDeltaTime;
            Vector3 velocity = fallVelocity;
            Vector3.SmoothDamp(transform.localPosition, target, ref velocity, 0.05f);

            fluffyRgbd.velocity = new Vector3(velocity.x, fallVelocity.y, velocity.z);
        }

        /// <summary>
        /// Computes the same pitch as UpdateGyroControls, but first enables the gyroscope and
        /// returns the value without subtracting InitialPitch.
        /// </summary>
        float ComputeInitialPitch()
        {
            Input.gyro.enabled = true;
            PhoneOrientationHandler.rotation = GyroToUnity(Input.gyro.attitude);

            Vector3 flatForward = Vector3.ProjectOnPlane(PhoneOrientationHandler.transform.forward, Vector3.up);
            float yaw = Vector3.Angle(flatForward, Vector3.forward);
            if (flatForward.x < 0f) yaw = -yaw;

            PhoneOrientationFilterHandler.transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            Vector3 pitchUp = Vector3.ProjectOnPlane(PhoneOrientationHandler.transform.up, PhoneOrientationFilterHandler.transform.forward);
            float pitch = Vector3.Angle(pitchUp, PhoneOrientationFilterHandler.transform.up);
            pitch *= pitchUp.magnitude;

            if (Vector3.Dot(pitchUp, PhoneOrientationFilterHandler.transform.right) < 0f) pitch = -pitch;

            return pitch;
        }

        /// <summary>
        /// Reorders and negates the attitude components into the frame the orientation handlers
        /// use; both gyro paths call this so their readings agree.
        /// </summary>
        private static Quaternion GyroToUnity(Quaternion q)
        {
            return new Quaternion(q.y, q.z, -q.x, -q.w);
        }

        /// <summary>
        /// Stop followed by Play restarts the sound and particles even if a previous coin effect is
        /// still running.
        /// </summary>
        public void CollectGold()
        {
            coinAudio.Stop();
            coinAudio.Play();
            coinFX.Stop();
            coinFX.Play();
        }

        void CheckRaycastCollisions()
        {
            CollisionObstacleResult result = TestObstacleCollision();
            if (result == CollisionObstacleResult.OBSTACLE)
            {
                if (OnCollideObstacle != null) OnCollideObstacle(ObstacleType.Obstacle);
            }
            else if (result == CollisionObstacleResult.SAW)
            {
                if (OnCollideObstacle != null) OnCollideObstacle(ObstacleType.Saw);
            }
        }

        /// <summary>
        /// Only the first collider within collisionDistance straight down is tested, and the
        /// Obstacle tag is checked before Saw. Tags are compared to enum names through ToString, so
        /// scene tags must match those names exactly.
        /// </summary>
        CollisionObstacleResult TestObstacleCollision()
        {
            RaycastHit hit;
            if (Physics.Raycast(new Ray(transform.position, Vector3.down), out hit, collisionDistance))
            {
                if (hit.collider.CompareTag(ObstacleType.Obstacle.ToString()))
                {
                    return CollisionObstacleResult.OBSTACLE;
                }
                if (hit.collider.CompareTag(ObstacleType.Saw.ToString()))
                {
                    return CollisionObstacleResult.SAW;
                }
            }
            return CollisionObstacleResult.NONE;
        }

        /// <summary>
        /// The first matching tag wins. Ice reports Ice, Saw reports Saw, Resistance reports Lava,
        /// and Fire reports Lava without a hit particle unless the saved skin has lavaResistant.
        /// </summary>
        void OnBoneCollided(Collision collision)
        {
            bool showHitParticle = true;
            ObstacleType? obstacleType = null;

            if (collision.gameObject.CompareTag(ObstacleType.Ice.ToString()))
            {
                obstacleType = ObstacleType.Ice;
            }
            else if (collision.gameObject.CompareTag(ObstacleType.Saw.ToString()))
            {
                obstacleType = ObstacleType.Saw;
            }
            else if (collision.gameObject.CompareTag(ObstacleType.Resistance.ToString()))
            {
                obstacleType = ObstacleType.Lava;
            }
            else if (collision.gameObject.CompareTag(ObstacleType.Fire.ToString()) && !saveService.Save.Skin.HasAttribute(skins.Attribute.lavaResistant))
            {
                obstacleType = ObstacleType.Lava;
                showHitParticle = false;
            }

            if (obstacleType.HasValue && OnCollideObstacle != null)
            {
                OnCollideObstacle(obstacleType.Value);
            }

            // Fragile skins report an Obstacle for any bone contact, in addition to any type found
            // above.
            if (appearance.Skin.HasAttribute(skins.Attribute.fragile) && OnCollideObstacle != null)
            {
                OnCollideObstacle(ObstacleType.Obstacle);
            }

            // Hit feedback plays only after the cooldown and when nothing tagged Obstacle or Saw
            // lies below within collisionDistance, so a contact the raycast path already reports
            // gets no hit feedback.
            if (canTriggerCollision && TestObstacleCollision() == CollisionObstacleResult.NONE)
            {
                canTriggerCollision = false;

                if (appearance.Skin.HasAttribute(skins.Attribute.bouncing))
                {
                    // The knockback direction is the horizontal part of the collision impulse,
                    // normalised and scaled by the skin multiplier; MoveFluffyWithClassicControls
                    // adds it to velocity and decays it.
                    bounceVelocity = Vector3.ProjectOnPlane(collision.impulse, Vector3.up).normalized * DataManager.Instance.Skins.bouncingMultiplier;
                }

                PlayHitSound();
                if (showHitParticle)
                {
                    PopHitParticle(collision.contacts[0].point);
                }

                StartCoroutine(resetTriggerCollision());
                MissionsAndAchievementsManager.Instance.OnObstacleHit();

                if (OnHitObstacle != null) OnHitObstacle();
            }
        }

        /// <summary>
        /// For example, a local position of (9, y, 12) has horizontal magnitude 15 and fires the
        /// event; it keeps firing on every step while outside, and handlers decide what follows.
        /// </summary>
        void CheckFluffyIsInTubeRange()
        {
            Vector2 horizontalPos = new Vector2(transform.localPosition.x, transform.localPosition.z);
            if (horizontalPos.magnitude >= TUBE_RANGE && OnCollideObstacle != null)
            {
                OnCollideObstacle(ObstacleType.Obstacle);
            }
        }

        void PopHitParticle(Vector3 hitPoint)
        {
            collisionFxInstance.transform.position = hitPoint;
            collisionFxInstance.Stop();
            collisionFxInstance.Play();
            collisionAudio.Stop();
            collisionAudio.Play();
        }

        /// <summary>
        /// Avoided-obstacle triggers are reported to missions. Laser and Fire trigger tags report
        /// their own types, while a Fire-tagged bone collision reports Lava.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<ObstacleAvoidedTrigger>())
            {
                var avoidedTrigger = other.GetComponent<ObstacleAvoidedTrigger>();
                MissionsAndAchievementsManager.Instance.OnAvoidObstacle(avoidedTrigger.ObstacleType);
            }

            ObstacleType? obstacleType = null;
            if (other.gameObject.CompareTag(ObstacleType.Laser.ToString()))
            {
                obstacleType = ObstacleType.Laser;
            }
            else if (other.gameObject.CompareTag(ObstacleType.Fire.ToString()))
            {
                obstacleType = ObstacleType.Fire;
            }

            if (obstacleType.HasValue && OnCollideObstacle != null)
            {
                OnCollideObstacle(obstacleType.Value);
            }
        }

        IEnumerator resetTriggerCollision()
        {
            yield return new WaitForSeconds(coolDownTime);
            canTriggerCollision = true;
        }

        /// <summary>
        /// Counts a hit from any raycaster registered with the current EventSystem, which must
        /// exist when this is called.
        /// </summary>
        bool IsPointerOverUIObject()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            return results.Count > 0;
        }
    }
}
