/*
 * Asset listing reward definitions. Each has a name, a GUID string, a Gatcha or Lottery type and a
 * list of integer delays.
 */
using System.Collections.Generic;
using quarefen.tools.editortools;
using UnityEngine;

namespace telvivik.fluffyfall.reward {
  [CreateAssetMenu( menuName = "Data/Rewards" )]
  public class Rewards : ScriptableObject {
    [System.Serializable]
    public struct RewardData {
      public string name;
      [GUID]
      public string guid;
      public RewardType type;
      public List<int> delays;
    }

    public enum RewardType {
      Gatcha, Lottery
    }
    public List<RewardData> rewards;

  }
}
