/*
 * Holds a dictionary-valued setting. XML reading goes to a supplied function, while copying and
 * comparing work entry by entry instead of on the dictionary reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.Multiwell.Settings
{
    public class AlgorithmDictParameter<TKey, TValue> : AlgorithmParameter<Dictionary<TKey, TValue>>
    {
        public delegate Dictionary<TKey, TValue> DelegateDictRead(XmlReader r);
        readonly DelegateDictRead reader;

        public AlgorithmDictParameter(string fieldName, Dictionary<TKey, TValue> initialValue, DelegateDictRead reader) : base(fieldName, initialValue, null, null)
        {
            this.reader = reader;
        }

        public override void Set(object o)
        {
            // Refills the current dictionary in place, so anyone holding the Value reference sees
            // the copied entries.
            Value.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in (Dictionary<TKey, TValue>)o)
            {
                Value.Add(pair.Key, pair.Value);
            }
        }

        public override bool Equals(IAlgorithmParameter other)
        {
            // other must hold a Dictionary<TKey, TValue>, or the cast throws.
            var source = (Dictionary<TKey, TValue>)other.Get();
            if (Value.Count != source.Count)
            {
                return false;
            }
            // Value.Count == source.Count
            foreach (KeyValuePair<TKey, TValue> pair in Value)
            {
                // Also check whether the values of the pair are same.
                if (source.ContainsKey(pair.Key))
                {
                    // Each value is compared with Equals. Equal counts plus every key of Value
                    // being present in source mean the key sets match. For example, {a:1, b:2}
                    // against {a:1, c:2} fails at b.
                    if (source[pair.Key].Equals(pair.Value))
                    {
                        continue;
                    }
                }
                // Exit loop early
                return false;
            }
            return true;
        }

        public override void Read(XmlReader r)
        {
            Value = reader(r);
        }
    }
}
