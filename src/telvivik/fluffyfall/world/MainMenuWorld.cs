using telvivik.fluffyfall.game;
using telvivik.fluffyfall.skins;
using UnityEngine;

namespace telvivik.fluffyfall.world
{
    /// <summary>
    /// The main menu's 3D scene, showing the equipped fluffy.
    /// </summary>
    public class MainMenuWorld : MonoBehaviour
    {
        [SerializeField]
        private FluffyAppearanceController fluffyAppearance;

        public void Init(Skin skin)
        {
            fluffyAppearance.SetSkin(skin);
        }
    }
}
