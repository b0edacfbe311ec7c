// Stand-in for Branelor.Tools (the maker's library, not served): BiDirectionalDictionary<TKey, TValue>, a
// one-to-one map looked up from either side; keys and values keep the order they were added in.
using System.Collections.Generic;

namespace Branelor.Tools
{
    public class BiDirectionalDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> backward = new Dictionary<TValue, TKey>();

        public int Count => forward.Count;
        public Dictionary<TKey, TValue>.KeyCollection Keys => forward.Keys;
        public Dictionary<TKey, TValue>.ValueCollection Values => forward.Values;

        public TValue this[TKey key] => forward[key];
        public TKey this[TValue value] => backward[value];

        /// <summary>Throws ArgumentException when the key or the value is there already.</summary>
        public void Add(TKey key, TValue value)
        {
            if (backward.ContainsKey(value))
                throw new System.ArgumentException("The value is already in the dictionary.");
            forward.Add(key, value);
            backward.Add(value, key);
        }

        public bool ContainsValue(TValue value) => backward.ContainsKey(value);

        public bool ContainsKey(TKey key) => forward.ContainsKey(key);

        /// <summary>Removes the key and its value; false when the key is not there.</summary>
        public bool Remove(TKey key)
        {
            if (!forward.TryGetValue(key, out TValue value))
                return false;
            forward.Remove(key);
            backward.Remove(value);
            return true;
        }

        public void Clear()
        {
            forward.Clear();
            backward.Clear();
        }
    }
}
