using System;

namespace telvivik.fluffyfall
{
    /// <summary>
    /// One owned skin in a save, by skin guid. Both save layouts (data.Save and
    /// services.save.v1_0_13.Save) keep a list of these.
    /// </summary>
    [Serializable]
    public class SkinSave
    {
        public string skinId;
        public bool isNew;
        public bool isShiny;
        public bool isOwnedByIAP;
    }
}
