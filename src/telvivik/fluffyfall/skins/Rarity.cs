namespace telvivik.fluffyfall.skins
{
    /// <summary>
    /// Special skins are never drawn by the gatcha.
    /// </summary>
    public enum Rarity
    {
        Common,
        Rare,
        Special
    }
}
