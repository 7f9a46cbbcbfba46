/*
 * Fills the name panel for a skin: the name's text, material and position, the new and rainbow
 * icons, and a description line coloured by rarity. Colours are dimmed when the skin is locked or
 * not rainbow. The rainbow state, meaning an owned shiny skin, drives most of the branches.
 * UpdateScale separately scales the panel's first child.
 */
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.skins;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
    public class GalleryFluffyNamePanel : MonoBehaviour
    {
        [Header("Fluffy Name")]
        [SerializeField] private Text fluffyName = null;
        [SerializeField] private Shadow fluffyNameShadow = null;
        [SerializeField] private Outline[] fluffyNameOutline = null;

        [Header("Description")]
        [SerializeField] private Text descriptionName = null;
        [SerializeField] private Shadow descriptionShadow = null;
        [SerializeField] private Outline[] descriptionOutline = null;

        [Header("Lock")]
        [SerializeField] private Image lockIcon = null;
        [SerializeField, Range(0, 1)] private float lockedAlpha;
        [SerializeField]
        private Color AlphaColor;

        [Header("New")]
        [SerializeField] private Image newIcon = null;
        [SerializeField] private CanvasGroup alphaGroup = null;

        [Header("RainBow")]
        [SerializeField]
        private Image rainbowIcon;
        [SerializeField]
        private Material RainBow;

        public void UpdateName(Skin skin, bool isLocked, bool isNew, bool hideDescriptionIfNotShiny = false)
        {
            // The outline arrays are reread from the text objects on every call, replacing
            // whatever was serialized.
            fluffyNameOutline = fluffyName.GetComponents<Outline>();
            descriptionOutline = descriptionName.GetComponents<Outline>();
            bool isRainbow = skin.IsShiny && skin.IsOwned;
            // Rainbow names get two leading spaces, the rainbow material and an x offset of -30.
            // Other names sit at the origin with no material.
            fluffyName.text = !isRainbow ? skin.name : "  " + skin.name;
            fluffyName.material = !isRainbow ? null : RainBow;
            newIcon.enabled = isNew;
            rainbowIcon.enabled = isRainbow;
            if (isRainbow)
            {
                fluffyName.transform.localPosition = new Vector3(-30, 0, 0);
            }
            else
            {
                fluffyName.transform.localPosition = new Vector3(0, 0, 0);
            }
            // Locked names stay white but at alpha 0.3, and their shadow and outlines take
            // AlphaColor instead of black.
            fluffyName.color = !isLocked ? Color.white : new Color(1, 1, 1, 0.3f);
            fluffyNameShadow.effectColor = !isLocked ? Color.black : AlphaColor;
            for (int i=  0; i < fluffyNameOutline.Length; i++)
            {
                fluffyNameOutline[i].effectColor = !isLocked ? Color.black : AlphaColor;
            }

            // The description shows unless the skin is not rainbow and hideDescriptionIfNotShiny
            // is set.
            descriptionName.enabled = true;
            if (!isRainbow)
            {
                if (hideDescriptionIfNotShiny)
                {
                    descriptionName.enabled = false;                  
                }
            }

            descriptionName.text = string.Empty;
            // Each attribute overwrites the text, so the last attribute's translation remains;
            // with no attributes the text stays empty.
            foreach (Attribute item in skin.attributes)
            {
                descriptionName.text = DataManager.Instance.Translation[AttributeUtility.GetText(item)];
            }
       
            // Common and Rare both use rareColor and Special uses specialColor; any other rarity
            // keeps the colour the text already had.
            switch (skin.rarity)
            {
                case Rarity.Common:
                case Rarity.Rare:
                    descriptionName.color = DataManager.Instance.Skins.rareColor;
                    break;
                case Rarity.Special:
                    descriptionName.color = DataManager.Instance.Skins.specialColor;
                    break;
                default:
                    break;
            }

            {
                // Non-rainbow descriptions move 57.5 percent toward white and drop to alpha 0.4,
                // so a colour of (0,0,1) becomes (0.575,0.575,1,0.4). Rainbow ones keep the rarity
                // colour at full alpha with a black shadow and outlines.
                Color c = isRainbow ? descriptionName.color : Color.Lerp(descriptionName.color, Color.white, 0.575f);
                descriptionName.color =  isRainbow ? new Color(c.r, c.g, c.b, 1)  : new Color(c.r, c.g, c.b, 0.4f);
                descriptionShadow.effectColor = isRainbow ? Color.black : AlphaColor;
                for (int i = 0; i < descriptionOutline.Length; i++)
                {
                    descriptionOutline[i].effectColor = isRainbow ? Color.black : AlphaColor;
                }
            }
        }

        public void UpdateScale(float displayScale)
        {
            // Only the first child is scaled, uniformly on all axes, so the panel's own transform
            // keeps its scale.
            transform.GetChild(0).localScale = Vector3.one * displayScale;
        }
    }
}
