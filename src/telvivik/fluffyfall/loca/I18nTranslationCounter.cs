/*
 * Debug asset counting how often each translation key is requested. Reading an unknown key through
 * the indexer adds it with count 0, and Use increments that count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.loca {
  [CreateAssetMenu( menuName = "Data/Translation Debug" )]
  public class I18nTranslationCounter : ScriptableObject {
    public List<KeyCount> keys;
    public KeyCount this [string key] {
      get {
        var kc = keys.Find( k => k.key == key );
        if ( kc == null ) {
          kc = new KeyCount {
            key = key,
            count = 0
          };
          keys.Add( kc );
        }
        return kc;
      }
    }
    public void Use(string key){
      this[key].count++;
    }

    [System.Serializable]
    public class KeyCount {
      public string key;
      public int count;
    }
  }
}
