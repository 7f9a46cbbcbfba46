using UnityEngine;

namespace telvivik.fluffyfall.world
{
    /// <summary>
    /// Marks where the selected fluffy stands in the gallery world.
    /// </summary>
    public class FluffyPosition : MonoBehaviour
    {
    }
}
