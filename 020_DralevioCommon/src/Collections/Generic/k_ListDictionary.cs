using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Collections.Generic
{
    /// <summary>
    /// A dictionary kept as a list of pairs in insertion order, for a few entries.
    /// </summary>
    public class k_ListDictionary<K, V> : IDictionary<K, V>
    {
        private readonly List<KeyValuePair<K, V>> mk_Pairs = new List<KeyValuePair<K, V>>();
        private readonly EqualityComparer<K> mk_Comparer = EqualityComparer<K>.Default;

        private int IndexOf(K ak_Key)
        {
            return mk_Pairs.FindIndex(p => mk_Comparer.Equals(p.Key, ak_Key));
        }

        public V this[K ak_Key]
        {
            get
            {
                int li_Index = IndexOf(ak_Key);
                if (li_Index < 0)
                    throw new KeyNotFoundException();
                return mk_Pairs[li_Index].Value;
            }
            set
            {
                int li_Index = IndexOf(ak_Key);
                if (li_Index < 0)
                    mk_Pairs.Add(new KeyValuePair<K, V>(ak_Key, value));
                else
                    mk_Pairs[li_Index] = new KeyValuePair<K, V>(ak_Key, value);
            }
        }

        public ICollection<K> Keys { get { return mk_Pairs.Select(p => p.Key).ToList(); } }
        public ICollection<V> Values { get { return mk_Pairs.Select(p => p.Value).ToList(); } }
        public int Count { get { return mk_Pairs.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(K ak_Key, V ak_Value)
        {
            if (IndexOf(ak_Key) >= 0)
                throw new System.ArgumentException("An element with the same key already exists.");
            mk_Pairs.Add(new KeyValuePair<K, V>(ak_Key, ak_Value));
        }

        public void Add(KeyValuePair<K, V> ar_Item) { Add(ar_Item.Key, ar_Item.Value); }
        public void Clear() { mk_Pairs.Clear(); }
        public bool Contains(KeyValuePair<K, V> ar_Item) { return mk_Pairs.Contains(ar_Item); }
        public bool ContainsKey(K ak_Key) { return IndexOf(ak_Key) >= 0; }
        public void CopyTo(KeyValuePair<K, V>[] ak_Array, int ai_Index) { mk_Pairs.CopyTo(ak_Array, ai_Index); }
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return mk_Pairs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public bool Remove(KeyValuePair<K, V> ar_Item) { return mk_Pairs.Remove(ar_Item); }

        public bool Remove(K ak_Key)
        {
            int li_Index = IndexOf(ak_Key);
            if (li_Index < 0)
                return false;
            mk_Pairs.RemoveAt(li_Index);
            return true;
        }

        public bool TryGetValue(K ak_Key, out V ak_Value)
        {
            int li_Index = IndexOf(ak_Key);
            ak_Value = li_Index < 0 ? default(V) : mk_Pairs[li_Index].Value;
            return li_Index >= 0;
        }
    }
}
