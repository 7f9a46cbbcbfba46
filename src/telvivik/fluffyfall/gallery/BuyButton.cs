using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.skins;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gallery {
  /// <summary>
  /// The gallery's store button, on the same object as its Button. It shows for skins not owned
  /// yet, with the store price when prices are shown.
  /// </summary>
  [RequireComponent( typeof( Button ) )]
  public class BuyButton : MonoBehaviour {
    [SerializeField] Text priceText;

    /// <summary>
    /// The price is empty while the store is not ready; the click then reports the store error.
    /// </summary>
    public void SetStatus( Skin skin , bool showPrices ) {
      gameObject.SetActive( !skin.IsOwned );
      priceText.text = showPrices ? IAPManager.Instance.GetProductPrice( skin ) : string.Empty;
    }
  }
}
