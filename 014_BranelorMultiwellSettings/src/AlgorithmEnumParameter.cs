/*
 * Stores an enum setting and accepts values either as the enum itself or as its name, converting
 * both through Enum.Parse.
 */
using System;

namespace Branelor.Multiwell.Settings
{
    public class AlgorithmEnumParameter<T> : AlgorithmParameter<T>
    {
        public AlgorithmEnumParameter(string fieldName, T initialValue, DelegateWrite writer, DelegateRead reader) :
            base(fieldName, initialValue, writer, reader)
        {
        }

        public override void Set(object o)
        {
            // Going through ToString lets o be either an enum value or a name string; an unknown
            // name throws.
            Value = (T)Enum.Parse(typeof(T), o.ToString());
        }

        public override object Parse(object o)
        {
            if (o is string)
            {
                try
                {
                    return (T)Enum.Parse(typeof(T), o.ToString());
                }
                catch
                {
                    // Null tells callers such as ModifySetting that the string names no member.
                    return null;
                }
            }
            return null;
        }
    }
}
