/*
 * Drives the gacha machine. Init chooses the price sprite and the rainbow look, Update pushes the
 * Water and Glass levels into their shaders every frame, and SetLevier maps the lever value onto
 * the animator, the water sound and the particles. GlassClicked rolls a skin, records it in the
 * save, charges gold unless the roll is free, marks the tutorial step done and plays the tap
 * animation. It remembers whether the skin, or only its shininess, was newly granted, so
 * ReleaseFluffy can undo that grant on a retry. OkClicked stops the glass draining.
 */
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.rainbowday;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using quarefen.core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.gatcha {
    public class GatchaManager : MonoBehaviour {
        
        /// <summary>
        /// Gold deducted from the save for each paid roll.
        /// </summary>
        public static int GATCHA_COST = 100;

        [Range(0,1)]
        public float Water;
        [Range(0, 1)]
        public float Glass;

        public AudioSource WaterAudio;
        public ParticleSystem[] WaterEffect;
        public Material WaterMaterial;
        public Material GlassMaterial;

        bool FullGlass;

        /// <summary>
        /// Animator parameter names; they must match the parameters in the machine's Animator
        /// Controller.
        /// </summary>
        static string TAPPED = "TappedGlass";
        static string OK = "TappedOk";
        static string LEVIER = "Levier";
        static string FULL_GLASS = "GlassFull";
        private bool removefluffyWhenRetry;
        private bool removeShinynessWhenRetry;
        [SerializeField] private Sprite freeGatchaTexture;
        [SerializeField] private Sprite paidGatchaTexture;
        [SerializeField] private Sprite freeGatchaRainbowTexture;
        [SerializeField] private Sprite paidGatchaRainbowTexture;

        Animator machineAnimator;
        private Skin previouslyWonSkin;
        public GameObject ShinyParticle;
        [SerializeField] private FluffyAppearanceController appearanceController;
        [SerializeField] private GameObject priceGameObject;

        void Start () {
            // Assigned in Start, so the animator-driven methods need Start to have run first.
            machineAnimator = GetComponent<Animator>();
        }

        [Header("RainBow")]
        public Material[] Materials;
        private bool isRainbowDay;

        public void Init(bool isFree)
        {
            var priceImage = priceGameObject.GetComponent<SpriteRenderer>();
            // Read before GenerateColor, which depends on isRainbowDay.
            isRainbowDay = RainbowDayManager.Instance.IsRainbowDay;
            GenerateColor();
            if (isFree) {
                if (isRainbowDay) {
                    priceImage.sprite = freeGatchaRainbowTexture;    
                }
                else {
                    priceImage.sprite = freeGatchaTexture;
                }
                
            }
            else {
                if (isRainbowDay) {
                    priceImage.sprite = paidGatchaRainbowTexture;
                }
                else {
                    priceImage.sprite = paidGatchaTexture;
                }
                
            }

        }

        public void GenerateColor()
        { 
            for (int i = 0; i < Materials.Length; i++)
            {
                if (isRainbowDay)
                {
                    Materials[i].SetFloat("_Rainbow", 1);
                }
                else
                {
                    Materials[i].SetFloat("_Rainbow", 0);
                }
            }
            // The shiny particle is shown only on rainbow days.
            if (isRainbowDay)
                ShinyParticle.SetActive(true);
            else
                ShinyParticle.SetActive(false);
        }

        void Update()
        {
            WaterMaterial.SetFloat("_Level", Water);

            if (FullGlass)
            {
                // While FullGlass is set, Glass drains at 4 per second, so a full glass empties in
                // 0.25 s; the clamp keeps it within 0 to 1.
                Glass = Mathf.Clamp(Glass - Time.deltaTime * 4, 0f, 1f);
            }
            GlassMaterial.SetFloat("_Level", Glass);

            // Glass at 0 gives 11.2, at 1 gives 3, and at 0.5 gives 7.1.
            WaterMaterial.SetFloat("_Debug", Mathf.Lerp(11.2f, 3, Glass));

        }

        public void SetLevier(float value)
        {
            machineAnimator.SetFloat(LEVIER, value);
            WaterAudio.volume = value;
            // A lever value of 0.5 gives emission rates of 5 and 10; WaterEffect needs at least
            // two entries.
            WaterEffect[0].emissionRate = value* 10;
            WaterEffect[1].emissionRate = value * 20;
        }
        public void GlassFull()
        {
            machineAnimator.SetTrigger(FULL_GLASS);
        }

        /// <summary>
        /// Returns what AddSkin reports; the out values describe the rolled skin for the caller.
        /// </summary>
        public bool GlassClicked(out Skin wonSkin, bool isFreeGatcha, out bool isNew, out bool isShiny, Skin previouslyWonSkin)
        {
            removefluffyWhenRetry = false;
            removeShinynessWhenRetry = false;
            this.previouslyWonSkin = previouslyWonSkin;
            FullGlass = true;
            //Pick the skin
            var save = Services.GetService<SaveService>();
            var randomService = Services.GetService<RandomSkinService>();
            var avoids = new List<Skin>();

            // The skin won on the previous roll is excluded, so a retry cannot return it.
            if (this.previouslyWonSkin != null) {
                avoids.Add(this.previouslyWonSkin);
            }
            // Depends only on the saved roll count. If a pick with this flag returns null, the
            // roll is repeated with it false.
            bool bonusDuplicates = save.Save.GatchaRolls < DataManager.Instance.Skins.initialGatchaTriesWithoutDuplicates;
            
            wonSkin = randomService.PickRandomSkin(out isShiny, bonusDuplicates, excludedSkins: avoids);
            if (wonSkin == null) {
                wonSkin = randomService.PickRandomSkin(out isShiny, false, excludedSkins: avoids);
            }
            // Read before AddSkin, so it reflects ownership as it stood before this roll.
            isNew = !wonSkin.IsOwned;
            if (isNew) {
                removefluffyWhenRetry = true;
            }

            // Shininess was rolled for a skin not yet shiny, so only the shininess is stripped on
            // retry.
            if (isShiny && !wonSkin.IsShiny)
            {
                removeShinynessWhenRetry = true;
            }

            //do not remove before save
            bool validated = save.Save.AddSkin(wonSkin, isShiny);

            appearanceController.SetSkin(wonSkin, false);
            appearanceController.SetOwned(false);

            if (!isFreeGatcha)
            {
                save.Save.RemoveGold(GATCHA_COST);
            }

            // Written and saved only once, the first time a roll reaches this point.
            if (save.Global.content.FTUEStep != GlobalData.FTUEStep.GatchaDone)
            {
                save.Global.content.FTUEStep = GlobalData.FTUEStep.GatchaDone;
                save.SaveGlobal(() =>
                {
                    Kilogger.Debug("SAVE FTUE DONE");
                });
            }

            // The roll is counted before the game save; the callback only logs the save result.
            save.Save.RollGatcha();
            save.SaveGame((b) =>
            {
                Kilogger.Debug("SAVE AFTER GATCHA " + b);
            });
            machineAnimator.SetTrigger(TAPPED);
            return validated;
        }

        public void OkClicked()
        {
            FullGlass = false;
            machineAnimator.SetTrigger(OK);
        }

        /// <summary>
        /// Undoes the previous grant: removes a skin that roll newly granted and saves, or strips
        /// shininess that this roll added.
        /// </summary>
        public void ReleaseFluffy(Skin skin)
        {
            var save = Services.GetService<SaveService>();
            // At most one undo is done: removing a new skin takes precedence, and stripping
            // shininess triggers no save here.
            if (removefluffyWhenRetry) {
                save.Save.RemoveSKin(skin);
                save.SaveGame((b) =>
                {
                    Kilogger.Debug("SAVE AFTER RETRY GATCHA " + b);
                }, false);
            }
            else if (removeShinynessWhenRetry)
            {
                save.Save.RemoveSkinShinyness(skin);
            }
        }
    }
}
