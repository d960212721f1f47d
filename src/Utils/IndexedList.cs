/*
 * Keeps values in two synchronized stores: _keys holds the keys in list order, and _dictionary
 * maps each key to its value. List operations go through _keys positions, and dictionary
 * operations go through _dictionary. Every mutation updates both stores, and checks that can throw
 * run before either changes, so both hold the same key set. _indexer derives a key from a value;
 * without it, Add(TValue), Insert and Remove(TValue) throw NotSupportedException. Stored values
 * must be non-null. The string-keyed subclass chooses an ordinal comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solrovan.CurplayTransmitter.Utils
{
    /// <summary>
    ///     The IndexedList is a combination of a List and a Dictionary
    ///     It combines the advantages of both types with only some limitations:
    ///     It is less memory efficient than a plain List. If the index field is unique
    ///     The list can be accessed over index or a key value
    /// </summary>
    /// <typeparam name="TValue">Value type of the list</typeparam>
    public class IndexedList<TValue> : IndexedList<string, TValue> where TValue : class
    {
        /// <summary>
        /// ignore_case picks the dictionary comparer, which decides key equality for lookups. Keys
        /// themselves are stored as given.
        /// </summary>
        public IndexedList(Func<TValue, string> indexer = null, bool ignore_case = false) : base(
            new List<string>(),
            new Dictionary<string, TValue>(ignore_case ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal),
            indexer)
        {
        }
    }

    /// <summary>
    ///     The IndexedList is a combination of a List and a Dictionary
    ///     It combines the advantages of both types with only some limitations:
    ///     It is less memory efficient than a plain List. If the index field is unique
    ///     The list can be accessed over index or a key value
    /// </summary>
    /// <typeparam name="TKey">Key type of the dictionary</typeparam>
    /// <typeparam name="TValue">Value type of the list and dictionary</typeparam>
    public class IndexedList<TKey, TValue> : IList<TValue>, IDictionary<TKey, TValue>, ICollection where TValue : class
    {
        /// <summary>
        /// Position in this list is the item's index; the value lives in _dictionary under the same
        /// key.
        /// </summary>
        private List<TKey> _keys;
        private Dictionary<TKey, TValue> _dictionary;
        private Func<TValue, TKey> _indexer;

        #region Hide Dictionary Methods

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches only when the stored value is the same reference, because == on a
            // class-constrained TValue compares references.
            if (item.Key == null || item.Value == null)
                throw new ArgumentNullException();
            return this[item.Key] == item.Value;
        }

        /// <summary>
        /// The pairs are copied in list order.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int array_index)
        {
            ((IEnumerable<KeyValuePair<TKey, TValue>>)this).ToList().CopyTo(array, array_index);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when the stored value is the same reference. A missing key reads as
            // null, which never equals a non-null item, so the call returns false.
            if (this[item.Key] != item.Value)
                return false;
            return Remove(item.Key);
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            foreach (var key in _keys)
            {
                // Each pair is found by scanning the dictionary with Equals. Enumerating n items
                // therefore performs up to n*(n+1)/2 key comparisons.
                yield return _dictionary.First(pair => pair.Key.Equals(key));
            }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // The key list doubles as the lock object for ICollection callers.
            get { return _keys; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            // Arrays whose element type does not cast to TValue[] throw InvalidCastException.
            CopyTo((TValue[])array, index);
        }

        #endregion

        /// <summary>
        /// Lets subclasses supply their own collections, for example a dictionary with a chosen
        /// comparer.
        /// </summary>
        protected IndexedList(List<TKey> keys, Dictionary<TKey, TValue> dictionary, Func<TValue, TKey> indexer = null)
        {
            this._keys = keys;
            this._dictionary = dictionary;
            this._indexer = indexer;
        }

        /// <summary>
        ///     Creates an empty IndexedList
        /// </summary>
        /// <param name="indexer">Function to get the key from a value</param>
        public IndexedList(Func<TValue, TKey> indexer = null) : this(new List<TKey>(), new Dictionary<TKey, TValue>(), indexer)
        {
        }

        /// <summary>
        ///     Creates an IndexedList with all items from a IEnumerable
        /// </summary>
        /// <param name="collection">IEnumerable to copy</param>
        /// <param name="indexer">Function to get the key from a value</param>
        public IndexedList(IEnumerable<TValue> collection, Func<TValue, TKey> indexer) : this(indexer)
        {
            // Each item goes through Add(TValue). A null indexer throws on the first item, and a
            // duplicate key throws ArgumentException while keeping the items added before it.
            AddRange(collection);
        }

        #region IDictionary<>

        public ICollection<TKey> Keys
        {
            // Read-only live view of the keys in list order.
            get { return _keys.AsReadOnly(); }
        }

        public ICollection<TValue> Values
        {
            // A new snapshot list on every call, in list order.
            get { return _keys.Select(key => _dictionary[key]).ToList(); }
        }

        public TValue this[TKey key]
        {
            get
            {
                // Unlike Dictionary, a missing key returns null instead of throwing. A null key
                // still throws from Dictionary.
                TValue result;
                if (_dictionary.TryGetValue(key, out result))
                    return result;
                return null;
            }
            set
            {
                // Replaces only an existing key's value; the item keeps its position.
                if (value == null)
                    throw new ArgumentNullException();

                if (!ContainsKey(key))
                    throw new KeyNotFoundException();

                _dictionary[key] = value;
            }
        }

        public void Add(TKey key, TValue value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // The dictionary is filled first, so a duplicate key throws before _keys is changed.
            _dictionary.Add(key, value);
            _keys.Add(key);
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            // The key is removed from the list only when the dictionary actually held it.
            // _keys.Remove is a linear search.
            if (_dictionary.Remove(key))
            {
                _keys.Remove(key);
                return true;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        #endregion

        #region Virtual IList<> impelmentation

        public TValue this[int index]
        {
            get
            {
                // Out-of-range reads return null. Out-of-range writes throw from _keys.
                if (index < 0 || index >= _keys.Count)
                    return null;

                return _dictionary[_keys[index]];
            }
            set
            {
                // The key at that position is kept even if the indexer would derive a different
                // key from the new value.
                _dictionary[_keys[index]] = value;
            }
        }

        public int IndexOf(TValue value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // Compares references and returns the first match, or -1.
            for (var i = 0; i < _keys.Count; ++i)
                if (_dictionary[_keys[i]] == value)
                    return i;
            return -1;
        }

        public void Insert(int index, TValue value)
        {
            if (_indexer == null)
                throw new NotSupportedException();

            if (value == null)
                throw new ArgumentNullException();

            // The key is derived and checked for duplicates before either store changes. index
            // follows List.Insert rules, from 0 to Count.
            var key = _indexer(value);

            if (ContainsKey(key))
                throw new ArgumentException();

            _keys.Insert(index, key);
            _dictionary.Add(key, value);
        }

        public void RemoveAt(int index)
        {
            // An invalid index throws from _keys before anything is removed.
            var key = _keys[index];
            _dictionary.Remove(key);
            _keys.RemoveAt(index);
        }

        #endregion

        #region Virtual ICollection<> impelmentation

        public int Count
        {
            get { return _keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TValue value)
        {
            if (_indexer == null)
                throw new NotSupportedException();

            if (value == null)
                throw new ArgumentNullException();

            // For example, with indexer p => p.Key, adding a value whose Key is "A" stores it
            // under "A" at the end of the list.
            var key = _indexer(value);
            Add(key, value);
        }

        public void AddRange(IEnumerable<TValue> collection)
        {
            foreach (var item in collection)
            {
                Add(item);
            }
        }

        public void Clear()
        {
            _keys.Clear();
            _dictionary.Clear();
        }

        public void CopyTo(TValue[] array, int array_index)
        {
            // Copies the Values snapshot in list order.
            Values.CopyTo(array, array_index);
        }

        public bool Remove(TValue value)
        {
            if (_indexer == null)
                throw new NotSupportedException();

            if (value == null)
                throw new ArgumentNullException();

            var key = _indexer(value);
            return Remove(key);
        }

        #endregion

        #region Virtual IEnumerable<> impelmentation
        public IEnumerator<TValue> GetEnumerator()
        {
            foreach (var key in _keys)
            {
                yield return _dictionary[key];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Additional methods
        public bool Contains(TValue value)
        {
            // Uses the default equality of TValue through a linear dictionary scan, unlike
            // IndexOf, which compares references.
            return _dictionary.ContainsValue(value);
        }

        public TValue Last
        {
            get
            {
                // Empty lists give null rather than throwing.
                if (Count == 0)
                    return null;
                return this[Count - 1];
            }
        }

        public TValue First
        {
            get
            {
                if (Count == 0)
                    return null;
                return this[0];
            }
        }

        public override string ToString()
        {
            var result = new StringBuilder("[");
            foreach (var item in this)
            {
                // A length other than 1 means an item already follows "[". Items "a" and "b"
                // produce "[a, b]", and an empty list produces "[]".
                if (result.Length != 1)
                    result.Append(", ");
                result.Append(item.ToString());
            }
            result.Append("]");
            return result.ToString();
        }
        #endregion
    }
}
