/*
 * Translates a Text component's content on each enable and logs both the key and the result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.data {
  [RequireComponent( typeof( Text ) )]
  public class TranslateTextDebug : MonoBehaviour {
    Text text;
    string key;

    public void OnEnable() {
      Setup();

    }

    public void Setup() {
      // The Text is cached only once, so later calls reuse the original key instead of the already
      // translated text.
      if ( !text ) {
        text = GetComponent<Text>();
        key = text.text;
      }
      Kilogger.Debug($"Key found : {key}");
      text.text = DataManager.Instance.Translation[key];
      Kilogger.Debug($"Translation found : {DataManager.Instance.Translation[key]}");

    }
  }
}
