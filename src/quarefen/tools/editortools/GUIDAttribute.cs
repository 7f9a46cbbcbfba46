using System;

namespace quarefen.tools.editortools
{
    /// <summary>
    /// Editor only: the string field holds a generated unique id. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GUIDAttribute : Attribute
    {
    }
}
