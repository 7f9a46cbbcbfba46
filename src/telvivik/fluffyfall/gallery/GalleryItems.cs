/*
 * Builds and manages the row of gallery items. Init clears any earlier items, creates one item per
 * skin from a template spaced by a fixed offset, and leaves them all hidden. Focus follows the
 * drag manager's focus-change event, and selection comes from the focus or from a skin guid. The
 * bulk show and hide methods animate every item except the focused or selected one.
 */
using telvivik.fluffyfall.skins;
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.gallery
{
    public class GalleryItems : MonoBehaviour
    {
        public Vector3 Offset { get { return itemsOffset; } }

        [SerializeField] private List<GalleryItem> items = null;
        [SerializeField] private Vector3 itemsOffset = Vector3.zero;
        [SerializeField] private GalleryItem itemTemplate = null;

        public GalleryItem FocusedItem { get; private set; }
        public GalleryItem SelectedItem { get; private set; }

        public List<GalleryItem> Items { get { return items; } }

        public void Init(List<Skin> skins, GalleryFluffiesPool pool, GalleryDrag dragManager)
        {
            if (items != null)
            {
                foreach (GalleryItem item in items)
                {
                    item.PrepareDestroy();
                    // Unity defers Destroy to the end of the frame, so the old objects still exist
                    // while the new ones are created.
                    Destroy(item.gameObject);
                }
            }
            items = new List<GalleryItem>();

            dragManager.OnFocusChange += OnFocusChanged;

            Vector3 position = Vector3.zero;

            foreach (Skin skin in skins)
            {
                GalleryItem item = Instantiate(itemTemplate, transform, false);
                // Item n sits at n times the offset in local space; with offset (2,0,0) and three
                // skins, they land at x 0, 2 and 4.
                item.transform.localPosition = position;
                item.Init(pool, skin);
                items.Add(item);

                position += itemsOffset;

                // Items start hidden and disabled, so none runs its per-frame distance update
                // until it is shown.
                item.Hide();
            }
        }

        public void SelectFocused()
        {
            SelectedItem = FocusedItem;
        }

        private void OnFocusChanged(GalleryItem newFocus)
        {
            FocusedItem = newFocus;
        }

        public void SelectSkin(Skin skin)
        {
            // Find returns null when no item's skin has a matching guid, which clears the
            // selection.
            SelectedItem = items.Find(i => i.Skin.guid == skin.guid);
        }

        public void HideAllButFocused()
        {
            foreach (GalleryItem item in items)
            {
                // When nothing is focused, FocusedItem is null and every item is hidden.
                if (item == FocusedItem)
                {
                    continue;
                }
                item.AnimateHide();
            }
        }

        public void ShowAllButFocused()
        {
            foreach (GalleryItem item in items)
            {
                if (item == FocusedItem)
                {
                    continue;
                }
                item.AnimateShow();
            }
        }

        public void HideAllButSelected()
        {
            foreach (GalleryItem item in items)
            {
                if (item == SelectedItem)
                {
                    continue;
                }
                item.AnimateHide();
            }
        }

    }
}
