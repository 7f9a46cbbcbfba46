using UnityEngine;

namespace telvivik.fluffyfall.ui
{
    public class iPhoneXTopDown : MonoBehaviour
    {
        [SerializeField]
        private float offset;

        [Header("Testing")]
        [SerializeField]
        private bool forceIphoneX;

        /// <summary>
        /// FOR TESTING PURPOSE ONLY to force the component to make a UI as if we where on an iPhone X
        /// 
        /// the availability to force this to true is restricted to debug build, so we'll never have
        /// to worry about this safeguard to be always false in release
        /// </summary>
        public bool ForceIphoneX
        {
            get { return Debug.isDebugBuild && forceIphoneX; }
        }

        private void Awake()
        {
            float defaultScreenHeight = Screen.height;
            // Top edge of the safe area in pixels.
            float height = Screen.safeArea.height + Screen.safeArea.position.y;
            float percentage = height / defaultScreenHeight;
            // With screen height 2436 and safe top 2392, percentage is about 0.982, giving 1800 *
            // 0.018 = 32.5.
            float scaledDistance = 1800 * (1f - percentage);
            RectTransform rectTransform = GetComponent<RectTransform>();
            // A negative offsetMax.y pulls the rect's top edge down, below the notch.
            rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -scaledDistance);
        }
    }
}
