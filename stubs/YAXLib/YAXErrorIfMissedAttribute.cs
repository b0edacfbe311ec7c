// Stand-in for YAXLib (XML serialization library, not served): YAXErrorIfMissedAttribute.
using System;

namespace YAXLib
{
    /// <summary>
    /// Marks a member whose element may be missing from the XML: TreatAs says how that is
    /// treated, DefaultValue is the value the member then takes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class YAXErrorIfMissedAttribute : Attribute
    {
        public YAXErrorIfMissedAttribute(YAXExceptionTypes treatAs)
        {
            TreatAs = treatAs;
        }

        public YAXExceptionTypes TreatAs { get; }

        public object DefaultValue { get; set; }
    }
}
