/*
 * Presents the fluffy model in the gallery in two modes. In the normal mode the look-at component
 * is active, and Show applies a skin's appearance. EnterPreview tweens the model to previewScale,
 * swaps look-at for the touch orbit, hides the aura and sends the control panel's drag and touch
 * events to the orbit. ExitPreview tweens back and detaches those handlers. Init hides the model
 * with both controllers off.
 */
using DG.Tweening;
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace telvivik.fluffyfall.gallery {
  public class FluffyGalleryController : MonoBehaviour {

    [SerializeField] Renderer fluffyRenderer;
    [SerializeField] FluffyLookAt lookat;
    [SerializeField] FluffyTouchOrbit orbit;

    BoxCollider boxCollider;
    BoxCollider BoxCollider {
      get {
        if ( !boxCollider ) {
          boxCollider = GetComponent<BoxCollider>();
        }
        return boxCollider;
      }
    }

    Vector3 focusCenter;

    FluffyAppearanceController fluffyAppearance;
    public FluffyAppearanceController FluffyAppearance {
      get {
        if ( !fluffyAppearance )
          fluffyAppearance = GetComponent<FluffyAppearanceController>();
        return fluffyAppearance;
      }
    }
    /// <summary>
    /// Duration in seconds of the scale and rotation tweens used when entering and leaving preview.
    /// </summary>
    [SerializeField,Range(0,10)] float hideAndShowTime;
    [SerializeField,Range(0,3)] float previewScale;
    GalleryControlPanel controlPanel;

    public void Init() {
      fluffyRenderer.enabled = false;
      lookat.enabled = false;
      orbit.enabled = false;
    }

    public void Hide() {
      lookat.enabled = false;
      fluffyRenderer.enabled = false;
      transform.rotation = Quaternion.identity;

    }

    public void Show( Skin skin ) {
      transform.rotation = Quaternion.identity;
      lookat.enabled = true;
      fluffyRenderer.enabled = true;
      transform.localScale = Vector3.one;
      SaveService save = Services.GetService<SaveService>();
      // The third argument is true when the skin stored in the current save equals this skin.
      FluffyAppearance.SetSkin( skin , skin.IsNew, save.Save.Skin == skin );
      FluffyAppearance.SetOwned( skin.IsOwned );
      // Shine shows only on owned skins, so an unowned shiny skin looks plain.
      FluffyAppearance.SetShiny( skin.IsShiny && skin.IsOwned );
    }

    public void UpdateSkin( Skin skin ) {
      FluffyAppearance.SetOwned( skin.IsOwned );
      FluffyAppearance.SetShiny( skin.IsShiny && skin.IsOwned );
    }

    void SetLookAtMode() {
      lookat.enabled = true;
    }

    public void SetFocus( bool isFocused ) {

    }

    public void EnterPreview( GalleryControlPanel controlPanel ) {
      transform.DOScale( previewScale * Vector3.one , hideAndShowTime );
      lookat.enabled = false;
      orbit.enabled = true;
      this.controlPanel = controlPanel;
      FluffyAppearance.DisableAura();

      // Each call adds one more handler per event. EnterPreview and ExitPreview must be paired, or
      // the orbit receives the same input more than once.
      controlPanel.OnDragEvent += orbit.Drag;
      controlPanel.OnBeginDragEvent += orbit.BeginDrag;
      controlPanel.OnEndDragEvent += orbit.EndDrag;
      controlPanel.OnTouch += orbit.Touch;
    }

    public void ExitPreview() {
      lookat.enabled = true;
      orbit.enabled = false;
      transform.DORotate( Vector3.zero , hideAndShowTime );
      transform.DOScale( Vector3.one , hideAndShowTime );
      FluffyAppearance.EnableAura();

      // controlPanel stays set after exit. Removing handlers that are already gone is a no-op in
      // C#, so a repeated ExitPreview has no further effect.
      if ( controlPanel ) {
        controlPanel.OnDragEvent -= orbit.Drag;
        controlPanel.OnBeginDragEvent -= orbit.BeginDrag;
        controlPanel.OnEndDragEvent -= orbit.EndDrag;
        controlPanel.OnTouch -= orbit.Touch;
      }
    }
  }
}
