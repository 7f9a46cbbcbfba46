using System;

namespace quarefen.tools.editortools
{
    /// <summary>
    /// Editor only: the field is shown read-only. No effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NotEditableAttribute : Attribute
    {
    }
}
