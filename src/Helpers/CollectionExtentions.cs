/*
 * Dictionary helpers that read, add or overwrite an entry without throwing on a missing or
 * duplicate key.
 */
using System.Collections.Generic;
using Solrovan.CurplayTransmitter.Helpers;

namespace Solrovan.CurplayTransmitter.Helpers
{
    public static class CollectionExtentions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;

            if (!dictionary.TryGetValue(key, out value))
                return default(TValue);

            return value;
        }

        /// <summary>
        /// Returns false and keeps the existing value when the key is present; otherwise adds the
        /// pair and returns true.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                return false;

            dictionary.Add(key, value);
            return true;
        }

        /// <summary>
        /// Returns the value that was overwritten, or default(TValue) when the key was new; the
        /// indexer both adds and overwrites.
        /// </summary>
        public static TValue Replace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            TValue oldValue;

            if(!dictionary.TryGetValue(key, out oldValue))
                oldValue = default(TValue);

            dictionary[key] = value;

            return oldValue;
        }
    }
}
