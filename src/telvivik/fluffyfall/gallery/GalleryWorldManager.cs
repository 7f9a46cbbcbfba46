/*
 * Connects the gallery's drag control, item list, fluffy pool and control panel, and re-exposes
 * their activity as its own events. Init must run first: it subscribes to the drag manager and
 * control panel and generates the pool. Populate then sizes the drag range and fills the items.
 * The remaining methods switch between browsing, preview and selection by enabling or disabling
 * dragManager and by showing or hiding items around the focused or selected one, and some of them
 * play the galleryDop sound.
 */
using System;
using System.Collections.Generic;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.world;
using UnityEngine;

namespace telvivik.fluffyfall.gallery {
	public class GalleryWorldManager : MonoBehaviour {

		public event Action<Skin, float> OnMove;
		public event Action OnTap;
		public event Action<Skin> OnChange;
		public event Action<bool> OnHitBorder;

		public GalleryControlPanel ControlPanel => controlPanel;
		public Skin FocusedSkin => items.FocusedItem.Skin;

		[SerializeField] GalleryItems items;
		[SerializeField] GalleryFluffiesPool pool;
		[SerializeField] GalleryDrag dragManager;
		[SerializeField] GalleryControlPanel controlPanel;
		[SerializeField] AudioSource galleryDop;
		[SerializeField] GalleryScreenController galleryscreencontroller;
		public FluffyPosition fluffyPosition;
		public void Init(FluffiesSkins skins) {
			dragManager.OnFocusChange += OnFocusChange;
			dragManager.OnMove += OnDragMove;
			dragManager.OnGalleryHitBorder += rightLimit => { if (OnHitBorder != null) OnHitBorder(rightLimit); };
			controlPanel.OnTap += TapAction;
			pool.Generate();
		}

		public void Populate(List<Skin> skins) {
			// The drag range is skins.Count times the item spacing on x, e.g. 10 skins at an
			// offset of 2 give 20.
			dragManager.Init(controlPanel, skins.Count * items.Offset.x);
			items.Init(skins, pool, dragManager);
		}

		void TapAction() {
			if (OnTap != null)
				OnTap();
		}

		void OnFocusChange(GalleryItem item) {
			if (OnChange != null) {
				OnChange(item.Skin);
				// The sound plays only when something listens to OnChange, the gallery screen's
				// CanvasGroup is interactable, and the sound isn't already playing.
				if(galleryscreencontroller.gameObject.GetComponent<CanvasGroup>().interactable && galleryDop.isPlaying==false) { galleryDop.Play(); }
			}
		}

		void OnDragMove() {
			if (OnMove != null)
				OnMove(FocusedSkin, items.FocusedItem.GetScale());
		}

		public void PreSelectSkin(Skin skin) {
			items.SelectSkin(skin);
		}

		public void FocusSkin(Skin skin) {
			// Items are matched by skin guid, not by reference; with no match, Find returns null.
			dragManager.PositionTo(items.Items.Find(i => i.Skin.guid == skin.guid));
		}

		public void AnimateFocusSkin(Skin skin, Action callback) {
			dragManager.DragTo(items.Items.Find(i => i.Skin.guid == skin.guid), 0.3f, callback);
		}

		public void ShowFocused(bool display) {
			items.FocusedItem.Show(display);
		}

		/// <summary>
		/// The focused item becomes the selected one before dragging is turned off and the others
		/// are hidden, and the returned skin comes from that selected item.
		/// </summary>
		public Skin Select() {
			items.SelectFocused();
			dragManager.enabled = false;
			items.HideAllButSelected();
			return items.SelectedItem.Skin;
		}

		public void EnterPreview() {
			dragManager.enabled = false;
			// Dragging is disabled first, then the strip moves onto the focused item over 0.1
			// seconds with an empty callback.
			dragManager.DragTo(items.FocusedItem, 0.1f, () => {});
			items.FocusedItem.EnterPreview(controlPanel);
			items.HideAllButFocused();
			galleryDop.Play();
		}

		public void ExitPreview() {
			dragManager.enabled = true;
			items.FocusedItem.ExitPreview();
			items.ShowAllButFocused();
			galleryDop.Play();
		}

		public void Show() {
			items.ShowAllButFocused();
		}

		public void ShowFocused() {
			items.FocusedItem.Show(true);
			items.FocusedItem.SetFocus(true);
			dragManager.enabled = true;
		}

		public void Hide() {
			items.HideAllButSelected();
			items.SelectedItem.Hide();
		}
		/// <summary>
		/// Returns the public fluffyPosition field as it was set from outside; nothing in this
		/// class writes it.
		/// </summary>
		public FluffyPosition GetSelectedPosition() {
			return fluffyPosition;
		}

		public void DisableControls() {
			dragManager.enabled = false;
		}

		public void EnableControls() {
			dragManager.enabled = true;
		}

		public void UpdateSkinStatuses() {
			foreach (var item in items.Items) {
				item.UpdateSkinStatus();
			}
		}
	}
}
