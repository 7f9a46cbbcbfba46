/*
 * Draws a random gacha skin in two steps. First it sets shininess, from a probability raised by a
 * skin attribute and doubled on rainbow day, unless the caller forces it on or off. Then it
 * filters a copy of the skin catalogue and picks one entry uniformly. It returns null when
 * filtering leaves nothing, which callers such as the calendar service treat as a signal to fall
 * back.
 */
using quarefen.core;

using System;
using System.Collections.Generic;

using telvivik.fluffyfall.data;
using telvivik.fluffyfall.skins;

using UnityEngine;
using telvivik.fluffyfall.rainbowday;

namespace telvivik.fluffyfall.services
{
    public class RandomSkinService
    : Service<RandomSkinServiceData>
    {
        private telvivik.fluffyfall.services.save.SaveService saveService;

        protected override void DoInit()
        {
            saveService = Services.GetService<telvivik.fluffyfall.services.save.SaveService>();
        }


        /// <summary>
        /// Picks the random skin based on the actual probabilities and leaks repartition, excluding owned skins
        /// Returns if random shiny, forceShiny for reward case only
        /// </summary>
        /// <returns></returns>
        public Skin PickRandomSkin(out bool isShiny, bool noDuplicates = false, bool forceShiny = false, bool noShiny = false, List<Skin> excludedSkins = null)
        {
            Kilogger.Debug("RANDOM SKIN SERVICE :: RANDOM PARAMTERS ----------------------- ");
            Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM PARAMTERS NO DUPLICATES {noDuplicates}");
            Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM PARAMTERS FORCE SHINY {forceShiny}");
            Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM PARAMTERS NO SHINY {noShiny}");

            if (excludedSkins != null)
            {
                foreach(Skin ex in excludedSkins)
                {
                    Kilogger.Debug($"RANDOM SKIN SERVICE :: EXCLUDED {ex.name}");
                }
            }

            // When both forceShiny and noShiny are true, noShiny wins and the draw is not shiny.
            isShiny = forceShiny ? true : RandomizeShinyness();

            isShiny = noShiny ? false : isShiny;

            Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM SHINYNESS IS {isShiny}");

            Skin randomSkin = SelectRandomSkin(isShiny, noDuplicates, excludedSkins);

            if(randomSkin != null)
            {
                Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM SKIN IS {randomSkin.name}");
            }
            else
            {
                Kilogger.Debug($"RANDOM SKIN SERVICE :: RANDOM SKIN IS NONE");
            }

            return randomSkin;
        }

        private Skin SelectRandomSkin(bool shiny, bool noDuplicates, List<Skin> excludedSkins)
        {
            // The catalogue list is copied so that RemoveAll never changes the shared data.
            List<Skin> availableSkins = new List<Skin>(DataManager.Instance.Skins.skins);

            availableSkins.RemoveAll(s => s.rarity == Rarity.Special);
            availableSkins.RemoveAll(s => !s.availableInGatcha);
            // Skins marked onlyShinyInGatcha stay in the pool only for a shiny draw.
            availableSkins.RemoveAll(s => !shiny && s.onlyShinyInGatcha);

            if (excludedSkins != null)
            {
                availableSkins.RemoveAll(s => {
                    // Excluded skins are matched by guid, not by reference.
                    return (excludedSkins.Find(ex =>ex.guid == s.guid) != null);
                });
            }

            if (noDuplicates)
            {
                availableSkins.RemoveAll(
                    s =>
                    {
                        // On a shiny draw, only skins already owned as shiny are removed. On a
                        // normal draw, any owned skin is removed.
                        return shiny ?
                            s.IsShiny && s.IsOwned
                            : s.IsOwned;
                    });
            }

            if(availableSkins.Count == 0)
            {
                return null;
            }
            Kilogger.Debug($"RANDOM SKIN SERVICE :: SELECTING RANDOM SKIN FROM {availableSkins.Count} POSSIBILITIES");

            // The integer overload excludes the upper bound, so the index always falls inside the
            // list.
            int randomIndex = UnityEngine.Random.Range(0, availableSkins.Count);
            return availableSkins[randomIndex];
        }

        private bool RandomizeShinyness()
        {
            float shinyProba = DataManager.Instance.Skins.shinyProbability;
            // Example: a base of 0.05 plus a 0.05 attribute bonus gives 0.1, and rainbow day
            // doubles it to 0.2. A probability of 1 or more is always shiny.
            shinyProba += !saveService.Save.HasSkinAttribute(skins.Attribute.ShinyLootProbaUp) ? 0f : DataManager.Instance.Skins.moreShinyAttributeBonus;

            shinyProba *= !RainbowDayManager.Instance.IsRainbowDay ? 1f : 2f;

            float randomValue = UnityEngine.Random.value;

            return randomValue < shinyProba;
        }
    }
}
