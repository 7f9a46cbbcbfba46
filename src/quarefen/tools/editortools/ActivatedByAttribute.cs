using System;

namespace quarefen.tools.editortools
{
    /// <summary>
    /// Editor only: the field is editable only while the named bool field is set. No effect at run
    /// time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ActivatedByAttribute : Attribute
    {
        public readonly string fieldName;

        public ActivatedByAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}
