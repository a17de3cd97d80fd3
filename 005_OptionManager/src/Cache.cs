using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// A keyed store of values, with one shared instance per key and value type.
    /// </summary>
    public class Cache<K, V>
    {
        private readonly Dictionary<K, V> entries = new Dictionary<K, V>();

        /// <summary>
        /// The shared dependency cache.
        /// </summary>
        public static Cache<K, V> DepCache { get; } = new Cache<K, V>();

        public bool Exists(K key) { return entries.ContainsKey(key); }

        /// <summary>
        /// Adds or replaces the value of the key.
        /// </summary>
        public void Add(K key, V value) { entries[key] = value; }

        /// <summary>
        /// Returns the value of the key, or the default (null) when absent.
        /// </summary>
        public V Get(K key)
        {
            V value;
            return entries.TryGetValue(key, out value) ? value : default(V);
        }

        /// <summary>
        /// Returns a copy of the keys, so the cache may change while they are walked.
        /// </summary>
        public IEnumerable<K> Keys() { return new List<K>(entries.Keys); }

        /// <summary>
        /// Clears the cache; the object stays usable.
        /// </summary>
        public void Dispose() { entries.Clear(); }
    }
}
