using System.Collections.Generic;

namespace CyneZo.Framework.Utils
{
    /// <summary>
    /// A one-to-one map that is read both ways: by key through the indexer and by value through
    /// GetKey. Adding a key or a value that is already present throws.
    /// </summary>
    public class BiDictionary<TKey, TValue>
    {
        Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        Dictionary<TValue, TKey> keys = new Dictionary<TValue, TKey>();

        public int Count
        {
            get { return values.Count; }
        }

        /// <summary>
        /// The values in the order they were added (nothing is ever removed).
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get { return values.Values; }
        }

        public TValue this[TKey key]
        {
            get { return values[key]; }
        }

        public void Add(TKey key, TValue value)
        {
            keys.Add(value, key);
            values.Add(key, value);
        }

        public TKey GetKey(TValue value)
        {
            return keys[value];
        }
    }
}
