/*
 * Relays each collision that this object's collider enters to any subscribers of an event.
 */
using System;
using telvivik.fluffyfall;
using telvivik.fluffyfall.game;
using UnityEngine;

namespace telvivik.fluffyfall
{
    public class BoneColliderHandler : MonoBehaviour
    {
        public event Action<Collision> OnBoneCollided;

        private void OnCollisionEnter(Collision collision)
        {
            this.OnBoneCollided?.Invoke (collision);
        }
    }
}
