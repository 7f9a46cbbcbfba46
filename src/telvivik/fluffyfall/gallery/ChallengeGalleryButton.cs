using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gallery {
  /// <summary>
  /// Badge shown instead of the store button on a skin won by a challenge.
  /// </summary>
  public class ChallengeGalleryButton : MonoBehaviour {
    [SerializeField] Text challengeName;

    public void SetChallenge( string name ) {
      challengeName.text = name;
    }
  }
}
