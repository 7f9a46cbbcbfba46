namespace telvivik.fluffyfall.iap {
    /// <summary>
    /// Kinds of purchasable item that are not skins.
    /// </summary>
    public enum NonFluffyIAPType {
        NO_ADS
    }
}
