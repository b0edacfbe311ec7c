/*
 * Wraps a setting whose value is a copyable class: XML reading goes through a delegate supplied by
 * the caller instead of the base string reader.
 */
using System.Xml;

using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    public class AlgorithmClassParameter<T> : AlgorithmParameter<T>
        where T : ICopyable
    {
        public delegate T DelegateClassRead(XmlReader r);

        readonly DelegateClassRead reader;

        public AlgorithmClassParameter(string fieldName, T initialValue, DelegateClassRead reader) : base(fieldName, initialValue, null, null)
        {
            this.reader = reader;
        }

        public override void Read(XmlReader r)
        {
            Value = reader(r);
        }

        public override void Set(object o)
        {
            // Copies into the existing Value rather than replacing it, so Value must be non-null
            // and keeps its identity.
            Value.Copy((T)o);
        }
    }
}
