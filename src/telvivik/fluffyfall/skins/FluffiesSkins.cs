using System.Collections.Generic;
using telvivik.fluffyfall.themes;
using UnityEngine;

namespace telvivik.fluffyfall.skins
{
    /// <summary>
    /// The catalogue of every skin, with the tuning of the skins' perks. The first skin is the one
    /// a save without a known current skin plays.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Fluffies Skins")]
    public class FluffiesSkins : ScriptableObject
    {
        public List<Skin> skins = new List<Skin>();

        [Header("Early speed (earlySpeedDown, earlySpeedUp), below this score")]
        public float earlyGameLimit;
        public float earlySpeedDownMultiplier;
        public float earlySpeedUpMultiplier;

        [Header("Gold (goldValueUp, goldProbaUp, goldProbaDown)")]
        public int goldValueMultiplier;
        public float goldProbaMultiplier;

        [Header("Bouncing")]
        public float bouncingMultiplier;

        [Header("Gatcha")]
        public float shinyProbability;
        public float moreShinyAttributeBonus;
        public int initialGatchaTriesWithoutDuplicates;

        [Header("Waits, in minutes (timeBetweenDailyRewardDown, timeBetweenMissionsDown)")]
        public int maxTimeBetweenDailyRewards;
        public float maxTimeBetweenMissions;

        [Header("Rarity colors")]
        public Color rareColor;
        public Color specialColor;

        /// <summary>
        /// Null when no skin has this guid.
        /// </summary>
        public Skin this[string guid] => GetSkin(guid);

        /// <summary>
        /// The skins of a theme, in catalogue order.
        /// </summary>
        public List<Skin> this[ThemeId themeId] => skins.FindAll(s => s.themeId == themeId);

        public Skin GetSkin(string guid)
        {
            return skins.Find(s => s.guid == guid);
        }

        /// <summary>
        /// Any skin but the random ones: what a skin with the random perk plays as.
        /// </summary>
        public Skin GetRandomSkin()
        {
            List<Skin> candidates = skins.FindAll(s => !s.HasAttribute(Attribute.random));
            return candidates[Random.Range(0, candidates.Count)];
        }
    }
}
