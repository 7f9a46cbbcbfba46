/*
 * Drives the look of one fluffy character. It copies the skin's materials for this instance,
 * clones the skin's effect objects and the particle prefabs under this transform, and animates a
 * face shader value through coroutines. SetSkin must run first: it copies the materials, binds the
 * skin texture and starts the blink loop. The death methods then swap in the death material, tween
 * shader values with DOTween, play particles and finally hide the renderer and invoke a callback.
 * ResetEffects undoes those death changes so the fluffy can be reused. The blinkCoroutine and
 * hitCoroutine handles are shared by every face method, which stops them before setting a new
 * expression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using telvivik.fluffyfall.skins;
using quarefen.core;
using UnityEngine;

namespace telvivik.fluffyfall.game
{
    public class FluffyAppearanceController : MonoBehaviour
    {

        // MESH
        
        [SerializeField]
        Mesh hdMesh;
        [SerializeField]
        Mesh sdMesh;
        
        // SHADER 

        private static string FLUFFY_FACE = "_FaceState";
        
        private static string FLUFFY_BURN = "_Burn";
        
        private static string FLUFFY_LASER = "_Laser";
        
        private static string FLUFFY_ICE = "_Ice";
        
        private static string FLUFFY_OWNED = "_Grey";

        /// <summary>
        /// Values written to the face material's face-state property; each number selects one
        /// expression in the shader.
        /// </summary>
        private static float SMILE = 1;
        private static float BLINK = 2;
        private static float HIT = 3;
        private static float DEAD = 4;
        private static float SLEEP = 5;

        /// <summary>
        /// Grey level that FadeOwnedCoroutine tweens toward; SetOwned(true) writes 0 directly
        /// instead of this value.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float GreyLevelWhenOwned;

        [SerializeField]
        [Range(0, 1)]
        private float GreyLevelWhenNotOwned = 1;

        [SerializeField]
        GameObject newAura;
        
        [SerializeField]
        GameObject selectedArrow;

        [Header("Particles")]
        [Space]
        [SerializeField]
        ParticleSystem obstacleDeathParticles;
        /// <summary>
        /// Each prefab field has an Instance partner: InstanciateParticles clones the prefab under
        /// this transform at Start, and later code only plays the clone.
        /// </summary>
        ParticleSystem obstacleDeathParticlesInstance;

        [SerializeField]
        ParticleSystem obstacleDeathChallengeParticles;
        ParticleSystem obstacleDeathChallengeParticlesInstance;

        [Space]
        [SerializeField]
        ParticleSystem fireParticles;
        ParticleSystem fireParticlesInstance;

        /// <summary>
        /// Seconds between starting the burn tween and calling Death.
        /// </summary>
        [SerializeField, Range(0, 5)]
        float burnDeathDelay;

        [SerializeField]
        ParticleSystem laserParticles;
        ParticleSystem laserParticlesInstance;

        [SerializeField, Range(0, 5)]
        float laserDeathDelay;

        [SerializeField]
        ParticleSystem sawParticles;
        ParticleSystem sawParticlesInstance;

        [SerializeField]
        ParticleSystem iceParticles;
        ParticleSystem iceParticlesInstance;

        [SerializeField]
        ParticleSystem waterParticles;
        ParticleSystem waterParticleInstance;

        [SerializeField]
        GameObject shinyParticles;
        
        [SerializeField]
        ParticleSystem changeSkinParticle;
        ParticleSystem changeSkinParticleInstance;
        
        /// <summary>
        /// useGameMaterial takes priority over useGalleryMaterial in InstanciateMaterials; with
        /// neither set, body slot 0 stays null.
        /// </summary>
        [SerializeField]
        bool useGameMaterial = true;

        [Header("Materials")]
        [Space]
        [SerializeField]
        private bool useGalleryMaterial;
        /// <summary>
        /// Per-instance copies made in InstanciateMaterials, so SetFloat and SetTexture here leave
        /// the skin's own material assets untouched.
        /// </summary>
        Material gameMaterial;
        Material galleryMaterial;
        Material deathMaterial;
        
        /// <summary>
        /// Starts as the assigned asset; the first InstanciateMaterials replaces it with a copy,
        /// and each later call copies the previous copy.
        /// </summary>
        [SerializeField]
        Material faceMaterial;

        SkinnedMeshRenderer fluffyRenderer;

        /// <summary>
        /// Looks up the first SkinnedMeshRenderer in this object or its children on first use and
        /// caches it; a destroyed renderer tests false, so it is looked up again.
        /// </summary>
        SkinnedMeshRenderer FluffyRenderer
        {
            get
            {
                if(!fluffyRenderer)
                {
                    fluffyRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                }
                return fluffyRenderer;
            }
        }
        
        /// <summary>
        /// Seconds that DeathDisparitionCoroutine waits before hiding the renderer and invoking the
        /// callback.
        /// </summary>
        [SerializeField, Range(0, 5)]
        float DisparitionTimeOut;

        /// <summary>
        /// Objects cloned from the current skin's effects list, kept so Show and Hide can toggle
        /// them and a skin change or death can destroy them.
        /// </summary>
        List<GameObject> skinEffects = new List<GameObject>();
        
        // Coroutines

        Coroutine blinkCoroutine;
        Coroutine hitCoroutine;
        
        public Skin Skin { get; private set; }
        
        void Start()
        {
            InstanciateParticles();
        }
        
        /// <summary>
        /// Builds a two-slot array: slot 0 holds the body copy (game or gallery) and slot 1 holds
        /// the face copy. deathMaterial is only copied in game mode, so Burn and Laserized need
        /// useGameMaterial.
        /// </summary>
        void InstanciateMaterials(Skin skin)
        { 
            Material[] materials = new Material[2];
            if(useGameMaterial)
            {
                gameMaterial = Instantiate(skin.GameMaterial);
                deathMaterial = Instantiate(skin.DeathMaterial);
                materials[0] = gameMaterial;   
            }
            else if(useGalleryMaterial)
            {
                galleryMaterial = Instantiate(skin.GalleryMaterial);
                materials[0] = galleryMaterial;   
            }

            if(faceMaterial)
            {
                faceMaterial = Instantiate(faceMaterial);
                materials[1] = faceMaterial;
            }
            
            FluffyRenderer.materials = materials;
        }

        void InstanciateSkinEffects(Skin skin)
        {
            // Removes the previous skin's effects first, so repeated SetSkin calls do not stack
            // them.
            DestroySkinEffects();
            foreach(var skinEffect in skin.effects)
            {
                skinEffects.Add(Instantiate(skinEffect, transform, false));
            }
        }

        void DestroySkinEffects()
        {
            foreach(var skinEffect in skinEffects)
            {
                Destroy(skinEffect);
            }
            skinEffects.Clear();
        }
        
        /// <summary>
        /// Each clone is stopped right after creation, so a system set to play on awake waits for
        /// PopParticles. An empty prefab field leaves its Instance null; ResetEffects skips nulls,
        /// but PopParticles expects a non-null system.
        /// </summary>
        void InstanciateParticles()
        {

            if(obstacleDeathParticles)
            {
                obstacleDeathParticlesInstance = Instantiate(obstacleDeathParticles, transform, false);
                obstacleDeathParticlesInstance.Stop();
            }
            
            if(fireParticles)
            {
                fireParticlesInstance = Instantiate(fireParticles, transform, false);
                fireParticlesInstance.Stop();
            }

            if(laserParticles)
            {
                laserParticlesInstance = Instantiate(laserParticles, transform, false);
                laserParticlesInstance.Stop();
            }

            if(sawParticles)
            {
                sawParticlesInstance = Instantiate(sawParticles, transform, false);
                sawParticlesInstance.Stop();
            }

            if(iceParticles)
            {
                iceParticlesInstance = Instantiate(iceParticles, transform, false);
                iceParticlesInstance.Stop();
            }

            if(waterParticles)
            {
                waterParticleInstance = Instantiate(waterParticles, transform, false);
                waterParticleInstance.Stop();
            }
            
            if(changeSkinParticle)
            {
                changeSkinParticleInstance = Instantiate(changeSkinParticle, transform, false);
                changeSkinParticleInstance.Stop();
            }
            
            if(obstacleDeathChallengeParticles)
            {
                obstacleDeathChallengeParticlesInstance = Instantiate(obstacleDeathChallengeParticles, transform, false);
                obstacleDeathChallengeParticlesInstance.Stop();
            }
        }
        
        public void Show()
        {
            // Toggles only the first Renderer found in the hierarchy, plus every skin effect
            // object.
            GetComponentInChildren<Renderer>().enabled = true;
            foreach(var i in skinEffects)
            {
                i.SetActive(true);
            }
        }   
        
        public void Hide()
        {
            GetComponentInChildren<Renderer>().enabled = false;
            foreach(var i in skinEffects)
            {
                i.SetActive(false);
            }
        }

        /// <summary>
        /// Uses the cached field rather than the FluffyRenderer property, so the renderer must
        /// already have been looked up, for example by SetSkin.
        /// </summary>
        public void SetHighQuality()
        {
            fluffyRenderer.sharedMesh = hdMesh;
        }

        public void SetLowQuality()
        {
            fluffyRenderer.sharedMesh = sdMesh;
        }
        
        /// <summary>
        /// Stops any pending blink or hit face, shows the smile and starts a fresh blink loop.
        /// </summary>
        public void ResetFace()
        {
            if(blinkCoroutine != null)
                StopCoroutine(blinkCoroutine);
            if(hitCoroutine != null)
                StopCoroutine(hitCoroutine);
            faceMaterial.SetFloat(FLUFFY_FACE, SMILE);
            blinkCoroutine = StartCoroutine(Blink());
        }

        /// <summary>
        /// One blink cycle. time, between 1 and 4, is the wait before the blink; waitBefore,
        /// between 0 and 3, only decides whether the cycle blinks twice (when it is above 2, about
        /// a third of rolls). Each blink frame lasts 0.07 s.
        /// </summary>
        IEnumerator Blink()
        {
            float waitBefore = UnityEngine.Random.Range(0,3f);
            float time = UnityEngine.Random.Range(1, 4f);
            yield return new WaitForSeconds(time);
            while(true)
            {
                faceMaterial.SetFloat(FLUFFY_FACE, BLINK);
                yield return new WaitForSeconds(0.07f);
                if(waitBefore > 2)
                {
                    faceMaterial.SetFloat(FLUFFY_FACE, SMILE);
                    yield return new WaitForSeconds(.07f);
                    faceMaterial.SetFloat(FLUFFY_FACE, BLINK);
                    yield return new WaitForSeconds(.07f);
                }
                faceMaterial.SetFloat(FLUFFY_FACE, SMILE);
                // The next cycle's handle is stored before this one exits. That way blinkCoroutine
                // always names the live cycle, and StopCoroutine on it ends the loop instead of
                // stopping a cycle that has already finished.
                blinkCoroutine = StartCoroutine(Blink());
                yield break;
	        }
        }

        /// <summary>
        /// Stops both face coroutines first, so a pending blink or hit cannot overwrite the dead
        /// face.
        /// </summary>
        void DeathFace()
        {
            if(blinkCoroutine != null)
                StopCoroutine(blinkCoroutine);
            if(hitCoroutine != null)
                StopCoroutine(hitCoroutine);
            faceMaterial.SetFloat(FLUFFY_FACE, DEAD);
        }

        /// <summary>
        /// Only the newest hit is tracked, and the blink loop keeps running, so a blink can replace
        /// the hit face before its 0.2 s are over.
        /// </summary>
        public void Hit()
        {
            hitCoroutine = StartCoroutine(HitCouroutine());
        }

        IEnumerator HitCouroutine()
        {
            faceMaterial.SetFloat(FLUFFY_FACE, HIT);
            yield return new WaitForSeconds(0.2f);
            faceMaterial.SetFloat(FLUFFY_FACE, SMILE);
        }

        /// <summary>
        /// StopAllCoroutines also cancels pending DelayAction calls and fades on this component.
        /// The blink handle is cleared afterwards so that SetSkin and FadeOwnedCoroutine will start
        /// a new loop.
        /// </summary>
        void Sleep()
        {
            StopAllCoroutines();
            blinkCoroutine = null;
            faceMaterial.SetFloat(FLUFFY_FACE, SLEEP);
        }
        
        /// <summary>
        /// Order matters here: Skin is set before EnableAura reads Skin.IsNew, and the materials
        /// are copied before textures are bound. Blinking starts only when no loop is recorded and
        /// the object is active, because Unity cannot start a coroutine on an inactive object.
        /// </summary>
        public void SetSkin(Skin skin, bool enableAura = false, bool enableArrow = false)
        {
            Skin = skin;
            InstanciateMaterials(skin);
            InstanciateSkinEffects(skin);
            
            if(gameMaterial)
            {
                // Any body copy that exists gets the skin texture on "_HeightMap"; the null checks
                // skip the copies the current mode did not create.
                gameMaterial.SetTexture("_HeightMap", skin.texture);
            }
            if(galleryMaterial)
            {
                galleryMaterial.SetTexture("_HeightMap", skin.texture);
            }
            if(deathMaterial)
            {
                deathMaterial.SetTexture("_HeightMap", skin.texture);
            }
            
            if(blinkCoroutine == null && gameObject.activeInHierarchy)
            {
                blinkCoroutine = StartCoroutine(Blink());
            }
            
            
            if(enableAura)
            {
                EnableAura();
            }
            else
            {
                DisableAura();
            }
            
            if(enableArrow)
            {
                EnableArrow();
            }
            else
            {
                DisableArrow();
            }
            SetShiny(skin.IsShiny);
        }
        
        /// <summary>
        /// shinyParticles is not null-checked, so it must be assigned for SetSkin and Death to
        /// work.
        /// </summary>
        public void SetShiny(bool shiny)
        {
            shinyParticles.SetActive(shiny);
        }

        public void EnableArrow()
        {
            if(selectedArrow)
            {
                selectedArrow.SetActive(true);
            }
        }

        public void DisableArrow()
        {
            if(selectedArrow)
            {
                selectedArrow.SetActive(false);
            }
        }

         public void DisableAura()
        {
            if(newAura)
            {
                newAura.SetActive(false);
            }   
        }
        
        /// <summary>
        /// Shows the aura only when the current skin is new; Skin must already have been set by
        /// SetSkin.
        /// </summary>
        public void EnableAura()
        {
            if(newAura)
            {
                newAura.SetActive(Skin.IsNew);
            }
            
        }
        
        /// <summary>
        /// Plays the change-skin burst, then swaps the skin 0.25 s later. SetSkin runs with its
        /// defaults here, so the aura and arrow are turned off; callback may be null.
        /// </summary>
        public void ChangeSkin(Skin skin, Action callback)
        {
            PopParticles(changeSkinParticleInstance);
            this.DelayInvoke(() =>
            {
                SetSkin(skin);
                callback?.Invoke();
            }, 0.25f);
        }

        /// <summary>
        /// DOTween.Clear kills every DOTween tween, not only this fluffy's. StopAllCoroutines stops
        /// the blink loop but leaves blinkCoroutine set, so SetSkin will not restart blinking
        /// afterwards; ResetFace will.
        /// </summary>
        public void ResetEffects()
        {
            DOTween.Clear();
            StopAllCoroutines();
            FluffyRenderer.enabled = true;
            if(deathMaterial)
            {
                deathMaterial.SetFloat(FLUFFY_BURN, 0);
                deathMaterial.SetFloat(FLUFFY_LASER, 0);
            }
            if(gameMaterial)
            {
                // The game copy replaces the death material on the body. If a gallery copy also
                // exists, it is assigned after the game copy and ends up on the body.
                FluffyRenderer.material = gameMaterial;
                gameMaterial.SetFloat(FLUFFY_ICE, 0);
            }
            if(galleryMaterial)
            {
                FluffyRenderer.material = galleryMaterial;
            }
            
            // StopEmittingAndClear also removes particles already alive, and true applies the stop
            // to child systems too.
            if(obstacleDeathParticlesInstance)
            {
                obstacleDeathParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(fireParticlesInstance)
            {
                fireParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(laserParticlesInstance)
            {
                laserParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(sawParticlesInstance)
            {
                sawParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(iceParticlesInstance)
            {
                iceParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(waterParticleInstance)
            {
                waterParticleInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
    
            if(changeSkinParticleInstance)
            {
                changeSkinParticleInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            
            if(obstacleDeathChallengeParticlesInstance)
            {
                obstacleDeathChallengeParticlesInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Uses the challenge variant of the burst only when a current challenge exists and has
        /// been accepted; the renderer disappears DisparitionTimeOut seconds later.
        /// </summary>
        public void Death(Action callback)
        {
            SetShiny(false);
            if(GameManager.Instance.CurrentChallenge && GameManager.Instance.CurrentChallenge.Accepted)
            {
                PopParticles(obstacleDeathChallengeParticlesInstance);
            }
            else
            {
                PopParticles(obstacleDeathParticlesInstance);
            }
            StartCoroutine(DeathDisparitionCoroutine(callback));
        }
        
        /// <summary>
        /// Tweens the death material's burn value from its current value to 1 over 1 s. Death
        /// follows after burnDeathDelay, so the callback fires after burnDeathDelay plus
        /// DisparitionTimeOut: a delay of 1.5 and a timeout of 2 give 3.5 s. ResetEffects cancels
        /// the pending Death.
        /// </summary>
        public void Burn(Action callback)
        {
            FluffyRenderer.sharedMaterial = deathMaterial;
            DeathFace();
            PopParticles(fireParticlesInstance);
            DOTween.To(()=> deathMaterial.GetFloat(FLUFFY_BURN), (float f) => {deathMaterial.SetFloat(FLUFFY_BURN, f);}, 1, 1);
            DelayAction(() =>
            {
                Death(callback);
            }, burnDeathDelay);
        }
        
        /// <summary>
        /// Sets grey instantly and needs a gallery copy. The not-owned branch ends in Sleep, which
        /// stops every coroutine on this component.
        /// </summary>
        public void SetOwned(bool isOwned)
        {
            if(isOwned)
            {
                galleryMaterial.SetFloat(FLUFFY_OWNED, 0);
                faceMaterial.SetFloat(FLUFFY_FACE, SMILE);
                if(blinkCoroutine != null)
                {
                    StopCoroutine(blinkCoroutine);
                }
                blinkCoroutine = StartCoroutine(Blink());
            }
            else
            {
                if(blinkCoroutine != null)
                {
                    StopCoroutine(blinkCoroutine);
                }
                galleryMaterial.SetFloat(FLUFFY_OWNED, GreyLevelWhenNotOwned);
                Sleep();
            }
        }

        public void FadeOwned()
        {
            StartCoroutine(FadeOwnedCoroutine());
        }

        /// <summary>
        /// Tweens the grey toward GreyLevelWhenOwned over 0.7 s, but the coroutine ends after 0.3 s
        /// without waiting for the tween. Blinking restarts only if Sleep cleared the handle.
        /// </summary>
        IEnumerator FadeOwnedCoroutine()
        {
            if(blinkCoroutine == null)
            {
                blinkCoroutine = StartCoroutine(Blink());
            }
            DOTween.To(
                () => galleryMaterial.GetFloat(FLUFFY_OWNED),
                v => galleryMaterial.SetFloat(FLUFFY_OWNED,v),
                GreyLevelWhenOwned,
                0.7f);
            yield return new WaitForSeconds(0.3f);
        }

        public void FadeUnOwned()
        {
            StartCoroutine(FadeUnOwnedCoroutine());
        }

        IEnumerator FadeUnOwnedCoroutine()
        {
            if(blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }
            DOTween.To(
                () => galleryMaterial.GetFloat(FLUFFY_OWNED),
                v => galleryMaterial.SetFloat(FLUFFY_OWNED,v),
                GreyLevelWhenNotOwned,
                0.7f);
            // Sleep runs while the 0.7 s tween is still going; it is a DOTween tween, not a
            // coroutine, so the grey keeps rising to GreyLevelWhenNotOwned.
            yield return new WaitForSeconds(0.3f);
            Sleep();
        }

        public void Laserized(Action callback)
        {
            FluffyRenderer.sharedMaterial = deathMaterial;
            DeathFace();
            PopParticles(laserParticlesInstance);
            DOTween.To(()=> deathMaterial.GetFloat(FLUFFY_LASER), (float f) => {deathMaterial.SetFloat(FLUFFY_LASER, f);}, 1, 1);
            DelayAction(()=>
            {
                Death(callback);
            }, laserDeathDelay);
        }

        /// <summary>
        /// Hides the skin effects and the renderer at once, then Death still plays the burst and
        /// waits DisparitionTimeOut before calling back.
        /// </summary>
        public void Sawed(Action callback)
        {
            DestroySkinEffects();
            fluffyRenderer.enabled = false;
            Death(callback);
        }

        /// <summary>
        /// callback is invoked without a null check, so every death path needs a non-null callback.
        /// </summary>
        IEnumerator DeathDisparitionCoroutine(Action callback)
        {
            yield return new WaitForSeconds(DisparitionTimeOut);
            DestroySkinEffects();
            fluffyRenderer.enabled = false;
            callback();
        }

        public void Wet()
        {
        }
        
        public void FrozenHit()
        {
            PopParticles(iceParticlesInstance);
        }

        /// <summary>
        /// Writes the ice value straight to the game copy; ResetEffects sets it back to 0.
        /// </summary>
        public void SetIceLevel(float iceLevel)
        {
            gameMaterial.SetFloat(FLUFFY_ICE, iceLevel);
        }

        /// <summary>
        /// Stopping before playing makes a repeated call restart both the burst and its optional
        /// sound from the beginning, rather than being ignored while they are still playing.
        /// </summary>
        public void PopParticles(ParticleSystem particleSystem)
        {
            var audio = particleSystem.GetComponent<AudioSource>();
            if(audio)
            {
                audio.Stop();
                audio.Play();
            }
            particleSystem.Stop();
            particleSystem.Play();
        }

        /// <summary>
        /// Runs a after time seconds as a coroutine on this component, so Sleep or ResetEffects
        /// cancels it.
        /// </summary>
        void DelayAction(Action a, float time)
        {
            StartCoroutine(DelayActionCoroutine(a, time));
        }

        IEnumerator DelayActionCoroutine(Action a, float time)
        {
            yield return new WaitForSeconds(time);
            a();
        }
    }
}
