namespace telvivik.fluffyfall.loca {
  /// <summary>
  /// Which of the current language's fonts a text uses.
  /// </summary>
  public enum FontType {
    classic,
    title
  }
}
