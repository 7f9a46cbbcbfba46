/*
 * Localizes a Text component on enable or when SetLanguage refreshes it. It sets the font for its
 * FontType and, unless changeFontOnly is set, replaces the text with the translation of the key
 * read from the text on the first Setup.
 */
using telvivik.fluffyfall.data;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.loca {
  [RequireComponent( typeof( Text ) )]
  public class TranslateText : MonoBehaviour {
    Text text;
    string key;
    [SerializeField] FontType fontType;
    [SerializeField] bool changeFontOnly;

    public void OnEnable() {
      Setup();
    }

    public void Setup() {
      if ( !text ) {
        text = GetComponent<Text>();
        key = text.text;
      }
      if ( DataManager.Instance != null ) {
        text.font = DataManager.Instance.Translation.GetCurrentFont( fontType );
        if ( changeFontOnly )
          return;
        // A key whose _ANDROID variant is in the key list uses that variant instead.
        if ( DataManager.Instance.Translation.keys.Contains( key + "_ANDROID" ) ) {
          text.text = DataManager.Instance.Translation[key + "_ANDROID"];
        } else {
          text.text = DataManager.Instance.Translation[key];
        }
      }

    }
  }
}
