/*
 * Asset holding the list of theme sheets. Each sheet has an id, an enabled flag, a name, an image
 * and a shadow color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace telvivik.fluffyfall.themes {
  [CreateAssetMenu( menuName = "Themes" )]
  public class Themes : ScriptableObject {
    public List<ThemeSheet> themes;
  }

  [System.Serializable]
  public class ThemeSheet {
    public ThemeId themeId;
    public bool isEnabled;
    public string themeName;
    public Sprite themeImage;
    public Color themeShadow;
  }
}
