/*
 * Forwards an ice level to the vignette image's material as the _IceEffect shader float.
 */
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.effects
{
    public class IceEffectManager : MonoBehaviour
    {
        [SerializeField]
        private RawImage vignetting;

        public void SetIceLevel(float iceLevel)
        {
            vignetting.material.SetFloat("_IceEffect", iceLevel);
        }
    }
}
