/*
 * Base hook for parts of a tube: Tube calls OnPop when it is used and OnDepop when it is released,
 * and both do nothing unless overridden.
 */
namespace telvivik.fluffyfall.game {
    using UnityEngine;

    public class TubeElement : MonoBehaviour
    {
        public virtual void OnPop()
        {
        }

        public virtual void OnDepop()
        {
        }
    }
}
