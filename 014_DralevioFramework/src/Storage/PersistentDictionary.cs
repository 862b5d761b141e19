/*
 * Wraps a dictionary loaded from an IUnitStorage and saves the whole dictionary back through that
 * storage after every change. Reads, lookups and enumeration go straight to the wrapped
 * dictionary. Add, Clear, the indexer setter and a successful Remove call Save afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dralevio.Framework.Storage
{
    public class PersistentDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<TKey, TValue> inner;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IUnitStorage<IDictionary<TKey, TValue>> storage;

        public PersistentDictionary(IUnitStorage<IDictionary<TKey, TValue>> storage)
        {
            Microsoft.Requires.NotNull(storage, nameof(storage));
            this.storage = storage;
            // A null result from Load becomes an empty Dictionary, which is saved only at the
            // first change.
            inner = LoadInner();
        }

        private IDictionary<TKey, TValue> LoadInner()
        {
            var result = this.storage.Load();
            if (result != null)
            {
                return result;
            }
            result = new Dictionary<TKey, TValue>();
            return result;
        }

        private void Persist()
        {
            this.storage.Save(inner);
        }

        /// <summary>
        /// The setter saves after every assignment, whether it adds a key or replaces a value.
        /// </summary>
        public TValue this[TKey key] { get { return inner[key]; } set { inner[key] = value; Persist(); } }

        public int Count { get { return inner.Count; } }

        public bool IsReadOnly { get { return inner.IsReadOnly; } }

        public ICollection<TKey> Keys { get { return inner.Keys; } }

        public ICollection<TValue> Values { get { return inner.Values; } }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(TKey key, TValue value)
        {
            // If inner.Add throws, for instance on a duplicate key, Persist is not reached and
            // nothing is saved.
            inner.Add(key, value);
            Persist();
        }

        public void Clear()
        {
            inner.Clear();
            Persist();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return inner.Contains(item);
        }

        public bool ContainsKey(TKey key)
        {
            return inner.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            inner.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return inner.GetEnumerator();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Save runs only when an entry was actually removed, so removing a missing entry
            // causes no write.
            var removed = inner.Remove(item);
            if(removed)
                Persist();
            return removed;
        }

        public bool Remove(TKey key)
        {
            var removed = inner.Remove(key);
            if (removed)
                Persist();
            return removed;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return inner.TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return inner.GetEnumerator();
        }
    }
}
