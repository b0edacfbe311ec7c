/*
 * Pairs a field name with a typed value and the delegates that turn it into element text and back.
 * Settings classes register these objects by name, then read, write, copy and compare them through
 * IAlgorithmParameter without knowing T.
 */
using System;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    public class AlgorithmParameter<T> : IAlgorithmParameter
    {
        readonly DelegateWrite writer;
        readonly DelegateRead reader;

        public string FieldName { get; }
        public T Value { get; set; }

        public AlgorithmParameter(string fieldName, T initialValue, DelegateWrite writer, DelegateRead reader)
        {
            this.writer = writer;
            this.reader = reader;
            this.FieldName = fieldName;
            Value = initialValue;
        }

        public string Write()
        {
            return writer(Value);
        }
        public delegate T DelegateRead(string s);

        public delegate string DelegateWrite(T val);

        public virtual void Read(XmlReader r)
        {
            // ReadString consumes the element text and leaves the reader on the end tag, which the
            // caller's read loop then steps over.
            Value = reader(r.ReadString());
        }

        public virtual bool Equals(IAlgorithmParameter other)
        {
            // Assumes other is an AlgorithmParameter<T>; any other type makes the cast throw.
            return Value.Equals(((AlgorithmParameter<T>)other).Value);
        }

        public virtual void Set(object o)
        {
            Value = (T)o;
        }

        public virtual object Get()
        {
            return Value;
        }

        public virtual object Parse(object o)
        {
            // Returning null means the value is not convertible; subclasses override this to
            // accept other input forms.
            if (o is T)
            {
                return o;
            }
            return null;
        }
    }
}
