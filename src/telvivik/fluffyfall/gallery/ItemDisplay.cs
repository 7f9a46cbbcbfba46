/*
 * Lends a gallery item a FluffyGalleryController from a shared pool while the item is within
 * displayDistance of the gallery centre, and gives it back when the item moves away or is hidden.
 * The hide flag decides whether a fluffy taken in UpdateDistance is shown with the item's skin.
 * Init must supply the pool and skin before UpdateDistance can take anything.
 */
using DG.Tweening;
using telvivik.fluffyfall.skins;
using UnityEngine;

namespace telvivik.fluffyfall.gallery {
	public class ItemDisplay : MonoBehaviour {
		[Range(0, 10)]
		[SerializeField] float displayDistance = 5f;
		GalleryFluffiesPool pool;
		FluffyGalleryController fluffy;
		public FluffyGalleryController Fluffy => fluffy;
		public bool IsDisplayed => fluffy != null;
		Skin skin;
		Vector3 galleryCenter;
		bool hide;

		void Awake() {
			// The centre is read once, from the parent's position at Awake.
			galleryCenter = transform.parent.position;
			hide = true;
		}

		public void Init(GalleryFluffiesPool pool, Skin skin) {
			this.pool = pool;
			this.skin = skin;
		}

		public void AnimateShow() {
			// Clearing hide before UpdateDistance lets a fluffy fetched there show at once; the
			// item then grows from scale 0 to 1 over 0.3 s.
			hide = false;
			UpdateDistance((transform.position - galleryCenter).magnitude);

			if(IsDisplayed)
				fluffy.Show(skin);

			transform.localScale = Vector3.zero;
			transform.DOScale(1f, .3f);
		}

		public void AnimateHide(System.Action callback) {
			// Hide and the callback run only after the 0.3 s shrink completes.
			transform.DOScale(0, 0.3f).OnComplete(() => {
				Hide();
				callback();
			});
		}

		public void Show() {
			hide = false;
			UpdateDistance((transform.position - galleryCenter).magnitude);

			if(IsDisplayed)
				fluffy.Show(skin);
		}

		public void Hide() {
			hide = true;
			if(IsDisplayed) {
				fluffy.Hide();
				pool.ReleaseFluffy(fluffy);
				fluffy = null;
			}
		}

		public void UpdateDistance(float distance) {
			// With displayDistance 5, an item at distance 4 with no fluffy takes one and an item
			// at 6 gives it back; if the pool has none, the next call tries again.
			if(distance < displayDistance) {
				if(!fluffy && pool) {
					fluffy = pool.GetFluffy();
					if(fluffy) {
						if(!hide)
							fluffy.Show(skin);
						fluffy.transform.SetParent(transform, false);
					}
				}
			}
			else if(fluffy) {
				pool.ReleaseFluffy(fluffy);
				fluffy = null;
			}
		}

		public void SetFocus(bool focus) {
			if(fluffy)
				fluffy.SetFocus(focus);
		}

		public void UpdateSkin() {
			if(IsDisplayed)
				fluffy.UpdateSkin(skin);
		}
	}
}
