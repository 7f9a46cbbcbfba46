using System.Collections.Generic;
using quarefen.core;
using quarefen.tools.editortools;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.themes;
using UnityEngine;

namespace telvivik.fluffyfall.skins
{
    /// <summary>
    /// The definition of one fluffy: its looks, perks, gatcha and shop data. Whether the player
    /// owns it, as a shiny or not yet seen, is read from the current save.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/Skin")]
    public class Skin : ScriptableObject
    {
        [GUID]
        public string guid;

        [Header("Gameplay")]
        public List<Attribute> attributes = new List<Attribute>();
        public Rarity rarity;
        public ThemeId themeId;

        [Header("Gatcha and shop")]
        public bool availableInGatcha;
        public bool onlyShinyInGatcha;
        public int goldValue;
        public string androidIAPID;
        public string iosIAPID;

        [Header("Looks")]
        public Texture texture;
        public Material GameMaterial;
        public Material DeathMaterial;
        public Material GalleryMaterial;
        public List<GameObject> effects = new List<GameObject>();

        public bool IsOwned => Services.GetService<SaveService>().Save.IsOwned(this);

        public bool IsShiny => Services.GetService<SaveService>().Save.IsShiny(this);

        public bool IsNew => Services.GetService<SaveService>().Save.IsNew(this);

        public bool HasAttribute(Attribute attribute)
        {
            return attributes.Contains(attribute);
        }
    }
}
