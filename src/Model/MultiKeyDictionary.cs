using System.Collections.Generic;
using System.Linq;

namespace PSADTPackageWizard.Model
{
    /// <summary>
    /// A dictionary whose values can be found by either of two keys. Values keeps the order in
    /// which the entries were added.
    /// </summary>
    public class MultiKeyDictionary<K1, K2, V>
    {
        private readonly List<K1> _order = new List<K1>();
        private readonly Dictionary<K1, V> _byFirstKey = new Dictionary<K1, V>();
        private readonly Dictionary<K1, K2> _secondKeys = new Dictionary<K1, K2>();
        private readonly Dictionary<K2, K1> _firstKeys = new Dictionary<K2, K1>();

        public int Count
        {
            get { return _byFirstKey.Count; }
        }

        /// <summary>
        /// A new list on every call, so callers may change it without touching the dictionary.
        /// </summary>
        public List<V> Values
        {
            get { return _order.Select(key => _byFirstKey[key]).ToList(); }
        }

        public void Add(K1 firstKey, K2 secondKey, V value)
        {
            _byFirstKey.Add(firstKey, value);
            _firstKeys.Add(secondKey, firstKey);
            _secondKeys.Add(firstKey, secondKey);
            _order.Add(firstKey);
        }

        public bool ContainsKey(K1 firstKey)
        {
            return _byFirstKey.ContainsKey(firstKey);
        }

        public bool TryGetValue(K1 firstKey, out V value)
        {
            return _byFirstKey.TryGetValue(firstKey, out value);
        }

        public bool TryGetValue(K2 secondKey, out V value)
        {
            K1 firstKey;
            if (secondKey != null && _firstKeys.TryGetValue(secondKey, out firstKey))
                return _byFirstKey.TryGetValue(firstKey, out value);
            value = default(V);
            return false;
        }

        public bool Remove(K1 firstKey)
        {
            K2 secondKey;
            if (!_secondKeys.TryGetValue(firstKey, out secondKey)) return false;
            _firstKeys.Remove(secondKey);
            _secondKeys.Remove(firstKey);
            _order.Remove(firstKey);
            return _byFirstKey.Remove(firstKey);
        }

        public void Clear()
        {
            _order.Clear();
            _byFirstKey.Clear();
            _secondKeys.Clear();
            _firstKeys.Clear();
        }
    }
}
