using System;
using UnityEngine;
using quarefen.core;
using telvivik.fluffyfall.effects;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.game
{
    /// <summary>
    /// This class is responsible of managing the ice's fill level, the ice screen and the ice particles.
    /// When the player hits an obstacle, the fluffy has a time lapse without hitting other obstacles.
    /// Then, the fluffy is hit, the ice fills up and the screen dims.
    /// </summary>
    public class IceManager : MonoBehaviour
    {
        [SerializeField, Range(0,1)]
        private float fillIceRate = 0.33f;
        [SerializeField, Range(0,1)]
        private float hitTimeCooldown = 0.3f;
        [SerializeField, Range(0,1)]
        private float iceResistanceMultiplier = 0.3f;
        
        [SerializeField, Range(0, 1)]
        private float IceFadeInTime;
        [SerializeField, Range(0, 10)]
        private float IceFadeOutTime;
        [SerializeField]
        private AudioSource IceLoopAudio;
        
        // Coroutines are used to fill and empty the ice bar progressively.
        private float currentIceFill;
        private Coroutine IceFadeOutCoroutine;
        private Coroutine IceFadeInCoroutine;
        private FluffyAppearanceController fluffyAppearance;
        private IceEffectManager iceScreen;
        private SaveService saveService;
        // To avoid the bar re-filling itself for each multiple impact on the fluffy, 
        // we jump out of the next fill In coroutine until some time has passed.
        private bool CanTriggerIceAgain = true;

        public float IceLevel => currentIceFill;
        
        public void Init(IceEffectManager iceScreen, FluffyAppearanceController fluffyAppearance)
        {
            saveService = Services.GetService<SaveService>();
            this.fluffyAppearance = fluffyAppearance;
            this.iceScreen = iceScreen;
        }

        /// <summary>
        /// Stop ice fade in and fade out coroutines and set the ice fill value to 0
        /// </summary>
        public void ResetIce()
        {
            if (IceFadeOutCoroutine != null)
            {
                StopCoroutine(IceFadeOutCoroutine);
                IceFadeOutCoroutine = null;
            }
            if (IceFadeInCoroutine != null)
            {
                StopCoroutine(IceFadeInCoroutine);
                IceFadeInCoroutine = null;
            }
            UpdateIceLevel(0);
        }

        /// <summary>
        /// Start the filling procedure of the ice bar.
        /// </summary>
        public void AddIce()
        {
            // Hits within hitTimeCooldown seconds of the last counted hit are ignored entirely,
            // including the mission counter.
            if (!CanTriggerIceAgain) return;
            
            MissionsAndAchievementsManager.Instance.OnHitIce();
            
            // Once the impact has been detected, we stop the ice protection time
            CanTriggerIceAgain = false;
            
            if (IceFadeOutCoroutine != null)
            {
                StopCoroutine(IceFadeOutCoroutine);
            }
            
            // Overriding any fading in coroutine that may be there for some reason (in case the player takes multiple hits)
            if (IceFadeInCoroutine != null)
            {
                StopCoroutine(IceFadeInCoroutine);
            }
            IceFadeInCoroutine = StartCoroutine(FadeInIce());

            // Starting the ice protection time
            StartCoroutine(CoolDownTime());
        }
        /// <summary>
        /// Update the ice fill level according to the given amount 
        /// </summary>
        public void AddIce(float amount)
        {
            UpdateIceLevel(Mathf.Clamp(currentIceFill + amount, 0f, 1f));
            // The fade-out only starts if none is running.
            if (IceFadeOutCoroutine == null)
            {
                IceFadeOutCoroutine = StartCoroutine(FadeOutIce());
            }
        }

        /// <summary>
        /// Ice protection time : just waiting the time given in the inspector,
        /// then allowing ice to trigger again.
        /// </summary>
        private System.Collections.IEnumerator CoolDownTime()
        {
            yield return new WaitForSeconds(hitTimeCooldown);
            
            CanTriggerIceAgain = true;
        }

        /// <summary>
        /// Filling procedure : just updating the ice level every frame according to the time left. 
        /// </summary>
        private System.Collections.IEnumerator FadeInIce()
        {
            float fateInStartTime = Time.time;
            float progress = 0;
            // The fill over the fade-in sums to about fillIceRate, or fillIceRate times
            // iceResistanceMultiplier for ice-resistant skins. For example 0.33 over 0.3 s adds
            // roughly 0.33 of the bar per hit, clamped to 1.
            while (Time.time - fateInStartTime < IceFadeInTime)
            {
                UpdateIceLevel(Mathf.Clamp(currentIceFill + progress, 0f, 1f));
                yield return new WaitForEndOfFrame();
                // The skin is read again every frame, so changing the skin mid-fade changes the
                // rate.
                if (GameManager.Instance.Fluffy.Appearance.Skin.HasAttribute(Attribute.iceResistant)) 
                    progress = Time.deltaTime * fillIceRate * iceResistanceMultiplier / IceFadeInTime;
                else 
                    progress = Time.deltaTime * fillIceRate / IceFadeInTime;
            }

            // Automatically fading out when the filling is complete
            IceFadeOutCoroutine = StartCoroutine(FadeOutIce());
        }

        /// <summary>
        /// Fading out procedure : same here, just updating the ice level every frame according to the dt and the volume necessary to make it disappear.
        /// </summary>
        private System.Collections.IEnumerator FadeOutIce()
        {
            float fateOutStartTime = Time.time;
            float progress = 0;
            while (Time.time - fateOutStartTime < IceFadeOutTime)
            {
                UpdateIceLevel(Mathf.Clamp(currentIceFill - progress, 0f, 1f));
                yield return new WaitForEndOfFrame();
                // The loop exits early once the bar is empty, so an empty bar never waits out the
                // full fade-out time.
                if (currentIceFill < float.Epsilon)
                    break;
                // Each frame removes deltaTime / IceFadeOutTime, so a full bar drains in
                // IceFadeOutTime seconds.
                progress = Time.deltaTime / IceFadeOutTime; 
            }
            IceFadeOutCoroutine = null;
        }

        private void UpdateIceLevel(float newFillRate)
        {
            currentIceFill = newFillRate;
            iceScreen.SetIceLevel(currentIceFill);
            fluffyAppearance.SetIceLevel(currentIceFill);
            // The loop volume follows the fill linearly, so the sound is silent when the bar is
            // empty.
            IceLoopAudio.volume = Mathf.Lerp(0, 1, currentIceFill);
        }
    }
}
