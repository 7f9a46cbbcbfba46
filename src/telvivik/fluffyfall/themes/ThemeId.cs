namespace telvivik.fluffyfall.themes {
  /// <summary>
  /// Identifies a gallery theme; each skin belongs to one.
  /// </summary>
  public enum ThemeId {
    Color
  }
}
