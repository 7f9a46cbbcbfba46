namespace telvivik.fluffyfall.skins
{
    public static class AttributeUtility
    {
        /// <summary>
        /// The translation key of an attribute's description, e.g. "ATTRIBUTE DRUNK".
        /// </summary>
        public static string GetText(Attribute attribute)
        {
            return "ATTRIBUTE " + attribute.ToString().ToUpperInvariant();
        }
    }
}
