/*
 * Drives one gallery slot. While the component is enabled, it measures its distance each frame
 * from the parent's position captured in Awake, and passes that distance to both the item display
 * and the scale component. Init must run before the show, hide, preview and skin calls, which all
 * go through the item display. Enabling the component turns the per-frame distance updates on, and
 * the hide paths turn them off.
 */
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;

namespace telvivik.fluffyfall.gallery
{
    public class GalleryItem : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; the collection finds items by comparing this skin's guid.
        /// </summary>
        public Skin Skin { get; internal set; }

        [SerializeField] private ScaleOnDistance scaleOnDistance = null;
        [SerializeField] private ItemDisplay itemDisplay = null;

        /// <summary>
        /// Captured once in Awake, so distances are measured from where the parent stood then, even
        /// if the parent moves later.
        /// </summary>
        private Vector3 galleryCenter = Vector3.zero;

        private void Awake()
        {
            galleryCenter = transform.parent.position;
        }

        public void Init(GalleryFluffiesPool pool, Skin skin)
        {
            Skin = skin;
            itemDisplay.Init(pool, skin);
        }

        public void Show(bool display)
        {
            enabled = true;

            if (display)
            {
                itemDisplay.Show();
            }
            // Calling Update directly makes distance and scale correct at once rather than on the
            // next frame.
            Update();
        }

        public void AnimateShow()
        {
            enabled = true;
            itemDisplay.AnimateShow();
        }

        public void PrepareDestroy()
        {
            itemDisplay.Hide();
        }

        public void Hide()
        {
            enabled = false;
            itemDisplay.Hide();
        }

        public void AnimateHide()
        {
            // The component stays enabled until the hide animation's callback, so distance and
            // scale keep updating while it plays.
            itemDisplay.AnimateHide(() => enabled = false);
        }

        public float GetScale()
        {
            return scaleOnDistance.GetScale();
        }


        private void OnEnable()
        {
            Update();
        }

        private void OnDisable()
        {

        }

        private void Update()
        {
            // Example: an item at (4,3,0) with the center at the origin gives distance 5, and both
            // the display and the scale component receive 5.
            float distance = (transform.position - galleryCenter).magnitude;
            itemDisplay.UpdateDistance(distance);
            scaleOnDistance.UpdateDistance(distance);
        }

        public void EnterPreview(ui.GalleryControlPanel controlPanel)
        {
            if (itemDisplay.Fluffy != null)
            {
                itemDisplay.Fluffy.EnterPreview(controlPanel);
            }
        }

        public void ExitPreview()
        {
            if (itemDisplay.Fluffy != null)
            {
                itemDisplay.Fluffy.ExitPreview();
            }
        }

        public void OnDrawGizmos()
        {
            if (itemDisplay.IsDisplayed)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.red;
            }
            // Green marks an item whose display is shown, red one that is not.
            Gizmos.DrawSphere(transform.position, 0.3f);
        }

        public void UpdateSkinStatus()
        {
            itemDisplay.UpdateSkin();
        }

        public void SetFocus(bool focus)
        {
            itemDisplay.SetFocus(focus);
        }
    }
}
