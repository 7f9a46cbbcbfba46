/*
 * Asset listing score steps. Each pairs a name and threshold value with a ps1 color range and a
 * ps2 color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.game {
  [CreateAssetMenu( menuName = "Data/ScoreSteps" )]
  public class ScoreSteps : ScriptableObject {
    [System.Serializable]
    public class ScoreStep {
      public string name;
      public int step;
      public Color ps1colorMin;
      public Color ps1colorMax;
      public Color ps2Color;
    }

    public List<ScoreStep> steps;
  }
}
