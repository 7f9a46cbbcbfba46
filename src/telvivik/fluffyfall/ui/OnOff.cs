namespace telvivik.fluffyfall.ui
{
    /// <summary>
    /// OnOffButton's states; the value is the index into its sprite and colour lists.
    /// </summary>
    public enum OnOff
    {
        On = 0,
        Off = 1
    }
}
