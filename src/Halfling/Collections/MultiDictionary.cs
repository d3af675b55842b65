using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Maps each key to any number of values. A key is held only while it has values.
    /// </summary>
    public class MultiDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _values = new Dictionary<TKey, List<TValue>>();
        private readonly bool _allowDuplicateValues;

        /// <summary>
        /// Without duplicates, adding a value a key already holds does nothing.
        /// </summary>
        public MultiDictionary(bool allowDuplicateValues)
        {
            _allowDuplicateValues = allowDuplicateValues;
        }

        /// <summary>
        /// The values of the key, in the order added; empty for a key not held.
        /// </summary>
        public IEnumerable<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                if (_values.TryGetValue(key, out values)) { return values; }
                return EmptyEnumerable<TValue>.Instance;
            }
        }

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_values.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                _values.Add(key, values);
            }
            if (_allowDuplicateValues || !values.Contains(value))
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// Removes one copy of the value from the key; false when the key does not hold it.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            List<TValue> values;
            if (!_values.TryGetValue(key, out values) || !values.Remove(value)) { return false; }
            if (values.Count == 0)
            {
                _values.Remove(key);
            }
            return true;
        }
    }
}
