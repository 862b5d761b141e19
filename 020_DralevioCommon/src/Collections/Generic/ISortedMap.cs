using System.Collections.Generic;

namespace Dralevio.Collections.Generic
{
    /// <summary>
    /// A position in an ordered collection: Current, ++ to the next one, and equality of
    /// positions. The end position holds no element.
    /// </summary>
    public abstract class k_Iterator<T>
    {
        public abstract T Current { get; }

        protected abstract k_Iterator<T> Next();

        protected abstract bool SamePosition(k_Iterator<T> ak_Other);

        public static k_Iterator<T> operator ++(k_Iterator<T> ak_Iterator)
        {
            return ak_Iterator.Next();
        }

        public static bool operator ==(k_Iterator<T> ak_First, k_Iterator<T> ak_Second)
        {
            if (ReferenceEquals(ak_First, ak_Second))
                return true;
            if (ReferenceEquals(ak_First, null) || ReferenceEquals(ak_Second, null))
                return false;
            return ak_First.SamePosition(ak_Second);
        }

        public static bool operator !=(k_Iterator<T> ak_First, k_Iterator<T> ak_Second)
        {
            return !(ak_First == ak_Second);
        }

        public override bool Equals(object ak_Other)
        {
            return ak_Other is k_Iterator<T> lk_Other && this == lk_Other;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }

    /// <summary>
    /// Key/value pairs kept in key order, walked by iterators; equal keys are kept side by side.
    /// </summary>
    public interface ISortedMap<K, V>
    {
        k_Iterator<KeyValuePair<K, V>> Begin { get; }
        k_Iterator<KeyValuePair<K, V>> End { get; }
        IEnumerable<K> Keys { get; }
        void Add(KeyValuePair<K, V> ar_Pair);
        void Add(K ak_Key, V ak_Value);
        /// <summary>Removes the element at the iterator and returns the iterator of the next one.</summary>
        k_Iterator<KeyValuePair<K, V>> Erase(k_Iterator<KeyValuePair<K, V>> ak_Iterator);
    }
}
