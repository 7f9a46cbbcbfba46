/*
 * Drives a buy button that slides between two scene positions and changes its colors by tier.
 * Awake passes clicks on to the OnButtonClicked event and places the button at outPos. Show
 * applies a tier's colors and material, writes the price and slides the button in. Hide slides it
 * back out. Subscribers stay attached until ClearEvents drops them all.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gallery {
  public class BuySecondaryButton : MonoBehaviour {
    [Header( "UI" )]
    [SerializeField] Button buyButton;
    [SerializeField] Text textUI;
    [SerializeField] Shadow TextShadow;
    [SerializeField] Image buttonImage;
    [SerializeField] Image buttonImageSecondary;

    [SerializeField] Transform outPos;
    [SerializeField] Transform inPos;

    [Header( "Classic Colors" )]
    [SerializeField] Color classicColor;
    [SerializeField] Color classicSecondaryColor;
    [SerializeField] Material classicMaterial;

    [Header( "Gold Colors" )]
    [SerializeField] Color goldColor;
    [SerializeField] Color goldSecondaryColor;
    [SerializeField] Material goldMaterial;

    [Header( "Rainbow Colors" )]
    [SerializeField] Color rainbowColor;
    [SerializeField] Color rainbowColorSecondary;
    [SerializeField] Material rainbowMaterial;

    [Header( "Rainbow Colors")]
    [SerializeField] Color disabledColor;
    [SerializeField] Color disabledSecondaryColor;
    [SerializeField] Material disabledMaterial;

    public enum ButtonType {
      Classic,
      Gold,
      Rainbow,
      Disabled
    }

    public event Action OnButtonClicked;

    void Awake() {
      // The event is checked at click time, so subscribers added after Awake still receive clicks,
      // and with no subscribers a click does nothing.
      buyButton.onClick.AddListener( () => {
        if ( OnButtonClicked != null )
          OnButtonClicked.Invoke();
      } );

      buyButton.transform.position = outPos.position;

    }

    public void Show( string price , ButtonType type ) {
      SetType( type );
      textUI.text = price;

      // DOKill(false) stops any running move without jumping it to its end. A Show during a Hide
      // therefore starts from wherever the button currently is.
      buyButton.transform.DOKill( false );
      buyButton.transform.DOMove( inPos.position , .2f , false );
    }

    void SetType( ButtonType type ) {
      Color col;
      Color secondary;
      Material material;
      switch ( type ) {
        case ButtonType.Classic:
          col = classicColor;
          secondary = classicSecondaryColor;
          material = classicMaterial;
          buyButton.interactable = true;
          break;
        case ButtonType.Gold:
          col = goldColor;
          secondary = goldSecondaryColor;
          material = goldMaterial;
          buyButton.interactable = true;
          break;
        case ButtonType.Rainbow:
          col = rainbowColor;
          secondary = rainbowColorSecondary;
          material = rainbowMaterial;
          buyButton.interactable = true;
          break;
        case ButtonType.Disabled:
        // Disabled and any value outside the enum share the disabled look. Only this branch makes
        // the button non-interactable.
        default:
          col = disabledColor;
          secondary = disabledSecondaryColor;
          material = disabledMaterial;
          buyButton.interactable = false;
          break;
      }

      buttonImage.color = col;
      buttonImageSecondary.color = secondary;
      // Both images share one material, and the secondary color also tints the text shadow.
      buttonImage.material = material;
      buttonImageSecondary.material = material;
      TextShadow.effectColor = secondary;
    }

    public void Hide() {
      buyButton.transform.DOKill( false );
      buyButton.transform.DOMove( outPos.position , .2f , false );
    }

    public void ClearEvents() {
      // Setting the event to null removes every subscriber at once.
      OnButtonClicked = null;
    }

  }
}
