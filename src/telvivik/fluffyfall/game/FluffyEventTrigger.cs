/*
 * Raises OnFluffyEnter or OnFluffyExit when a collider that carries a FluffyGameController enters
 * or leaves this object's trigger. Other colliders are ignored, and nothing is raised when no
 * handler is subscribed.
 */
using UnityEngine;
using System;

namespace telvivik.fluffyfall.game
{
    public class FluffyEventTrigger : MonoBehaviour
    {
        public event Action OnFluffyEnter;
        public event Action OnFluffyExit;

        private void OnTriggerEnter(Collider other)
        {
            var fluffyCtrl = other.GetComponent<FluffyGameController>();
            if (fluffyCtrl != null)
            {
                if (OnFluffyEnter != null) OnFluffyEnter();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var fluffyCtrl = other.GetComponent<FluffyGameController>();
            if (fluffyCtrl != null)
            {
                if (OnFluffyExit != null) OnFluffyExit();
            }
        }
    }
}
