/*
 * Keeps this object's world rotation at identity every frame, ignoring any parent's rotation.
 */
using UnityEngine;

public class GoldFX : MonoBehaviour
{
    void Update()
    {
        transform.rotation = Quaternion.identity;
    }
}
