/*
 * Keeps a fixed set of FluffyGalleryController instances for reuse. Generate creates bufferSize
 * copies of the template under this object, initialises and hides each one, and marks them all
 * available. GetFluffy hands out the first available one, or null when none is left, and never
 * creates more. ReleaseFluffy reparents one back here and makes it available again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.gallery
{
    public class GalleryFluffiesPool : MonoBehaviour
    {
        [SerializeField]
        private int bufferSize;
        [SerializeField]
        private List<FluffyGalleryController> fluffies;
        [SerializeField]
        private List<FluffyGalleryController> availableFluffies;
        [SerializeField]
        private FluffyGalleryController template;

        public void ResetPool()
        {
            // Every generated instance becomes available again, without reparenting or hiding any
            // that are in use.
            availableFluffies = new List<FluffyGalleryController>(fluffies);
        }

        public void Generate()
        {
            fluffies = new List<FluffyGalleryController>();
            for (int i = 0; i < bufferSize; i++)
            {
                FluffyGalleryController inst = Instantiate(template, this.transform, false);
                inst.Init();
                inst.Hide();
                fluffies.Add(inst);
            }
            ResetPool();
        }

        public FluffyGalleryController GetFluffy()
        {
            if (availableFluffies.Count > 0)
            {
                FluffyGalleryController controller = availableFluffies[0];
                availableFluffies.RemoveAt(0);
                return controller;
            }
            return null;
        }

        public void ReleaseFluffy(FluffyGalleryController fluffy)
        {
            fluffy.transform.SetParent(this.transform, false);
            // Nothing stops the same instance from being added twice, in which case GetFluffy can
            // hand it out twice.
            availableFluffies.Add(fluffy);
        }
    }
}
