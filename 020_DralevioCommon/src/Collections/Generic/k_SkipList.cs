using System;
using System.Collections.Generic;

namespace Dralevio.Collections.Generic
{
    /// <summary>
    /// A sorted map over a skip list: nodes ordered by the key's IComparable, found through
    /// express lanes of random height; the bottom lane is a doubly linked list the iterators walk.
    /// An erased node keeps its links, so its iterator still gives its element and its successor.
    /// </summary>
    public class k_SkipList<K, V> : ISortedMap<K, V>
    {
        private const int MaxLevel = 16;

        private sealed class k_Node
        {
            internal KeyValuePair<K, V> Pair;
            internal readonly k_Node[] Next;
            internal k_Node Prev;

            internal k_Node(KeyValuePair<K, V> ar_Pair, int ai_Level)
            {
                Pair = ar_Pair;
                Next = new k_Node[ai_Level];
            }
        }

        private sealed class k_NodeIterator : k_Iterator<KeyValuePair<K, V>>
        {
            internal readonly k_Node Node;

            internal k_NodeIterator(k_Node ak_Node)
            {
                Node = ak_Node;
            }

            public override KeyValuePair<K, V> Current
            {
                get
                {
                    if (Node == null)
                        throw new InvalidOperationException("End iterator has no element");
                    return Node.Pair;
                }
            }

            protected override k_Iterator<KeyValuePair<K, V>> Next()
            {
                return new k_NodeIterator(Node?.Next[0]);
            }

            protected override bool SamePosition(k_Iterator<KeyValuePair<K, V>> ak_Other)
            {
                return ak_Other is k_NodeIterator lk_Other && lk_Other.Node == Node;
            }
        }

        private readonly k_Node mk_Head = new k_Node(default(KeyValuePair<K, V>), MaxLevel);
        private readonly Comparer<K> mk_Comparer = Comparer<K>.Default;
        private readonly Random mk_Random = new Random(1);
        private int mi_Level = 1;

        public k_Iterator<KeyValuePair<K, V>> Begin
        {
            get { return new k_NodeIterator(mk_Head.Next[0]); }
        }

        public k_Iterator<KeyValuePair<K, V>> End
        {
            get { return new k_NodeIterator(null); }
        }

        public IEnumerable<K> Keys
        {
            get
            {
                for (k_Node lk_Node = mk_Head.Next[0]; lk_Node != null; lk_Node = lk_Node.Next[0])
                    yield return lk_Node.Pair.Key;
            }
        }

        public void Add(K ak_Key, V ak_Value)
        {
            Add(new KeyValuePair<K, V>(ak_Key, ak_Value));
        }

        public void Add(KeyValuePair<K, V> ar_Pair)
        {
            var lk_Update = new k_Node[MaxLevel];
            k_Node lk_Node = mk_Head;
            for (int i = mi_Level - 1; i >= 0; i--)
            {
                // Equal keys go after the ones already there.
                while (lk_Node.Next[i] != null && mk_Comparer.Compare(lk_Node.Next[i].Pair.Key, ar_Pair.Key) <= 0)
                    lk_Node = lk_Node.Next[i];
                lk_Update[i] = lk_Node;
            }

            int li_Level = 1;
            while (li_Level < MaxLevel && mk_Random.Next(2) == 0)
                li_Level++;
            for (int i = mi_Level; i < li_Level; i++)
                lk_Update[i] = mk_Head;
            mi_Level = Math.Max(mi_Level, li_Level);

            var lk_New = new k_Node(ar_Pair, li_Level);
            for (int i = 0; i < li_Level; i++)
            {
                lk_New.Next[i] = lk_Update[i].Next[i];
                lk_Update[i].Next[i] = lk_New;
            }
            lk_New.Prev = lk_Update[0];
            if (lk_New.Next[0] != null)
                lk_New.Next[0].Prev = lk_New;
        }

        public k_Iterator<KeyValuePair<K, V>> Erase(k_Iterator<KeyValuePair<K, V>> ak_Iterator)
        {
            k_Node lk_Target = ((k_NodeIterator)ak_Iterator).Node;
            if (lk_Target == null || lk_Target.Prev == null)
                return ++ak_Iterator;

            // Unlink on every upper lane of the node; keys are not compared, so a key changed
            // while in the list is still found.
            for (int i = 1; i < lk_Target.Next.Length; i++)
            {
                k_Node lk_Node = mk_Head;
                while (lk_Node.Next[i] != null && lk_Node.Next[i] != lk_Target)
                    lk_Node = lk_Node.Next[i];
                if (lk_Node.Next[i] == lk_Target)
                    lk_Node.Next[i] = lk_Target.Next[i];
            }
            if (lk_Target.Prev.Next[0] == lk_Target)
                lk_Target.Prev.Next[0] = lk_Target.Next[0];
            if (lk_Target.Next[0] != null)
                lk_Target.Next[0].Prev = lk_Target.Prev;
            lk_Target.Prev = null;
            return new k_NodeIterator(lk_Target.Next[0]);
        }
    }
}
