using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;


namespace Dralevio.Common.Collections.Generic
{
  public class LockFreeStack<T>
  {
    static bool CAS(ref Node location, Node comparand, Node newValue)
    {
      return comparand == Interlocked.CompareExchange(ref location, newValue, comparand);
    }

    public LockFreeStack()
    {
      this.head = new Node(default(T));
    }

    public void Push(T item)
    {
      Node newNode = new Node(item);
      do
      {
        newNode.Next = this.head.Next;
      }
      while (!CAS(ref this.head.Next, newNode.Next, newNode));
    }

    public void PushLast(T item)
    {
      Node newNode = new Node(item);
      Node last;
      do
      {
        last = this.head;
        while (last.Next != null)
          last = last.Next;
      }
      while (!CAS(ref last.Next, null, newNode));
    }

    public T Pop()
    {
      Node node;
      do
      {
        node = this.head.Next;
        if (node == null)
          return default(T);
      }
      while (!CAS(ref this.head.Next, node, node.Next));
      return node.Item;
    }

    public T Peek()
    {
      Node node = this.head.Next;
      if (node == null)
        return default(T);

      return node.Item;
    }


    #region IList<T> Members

    public bool IsEmpty
    {
      get { return this.head.Next == null; }
    }

    public int IndexOf(T item)
    {
      Node p = this.head.Next;
      int index = 0;
      while (p != null && !object.Equals(p.Item, item))
      {
        p = p.Next;
        ++index;
      }
      if (p == null)
        return -1;

      return index;
    }

    public void Insert(int index, T item)
    {
      Node nn = new Node(item);
      Node p;
      Node n;
      do
      {
        int i = index;
        p = this.head;
        n = this.head.Next;
        while (i != 0 && n != null)
        {
          p = n;
          n = n.Next;
          --i;
        }
        if (n == null && i != 0)
          throw new IndexOutOfRangeException();

        nn.Next = n;
      }
      while (!CAS(ref p.Next, n, nn));
    }

    public void RemoveAt(int index)
    {
      if (index == 0)
      {
        this.Pop();
        return;
      }

      Node p;
      Node n;
      do
      {
        int i = index;
        p = this.head;
        n = this.head.Next;
        while (i != 0 && n != null)
        {
          p = n;
          n = n.Next;
          --i;
        }
        if (n == null)
          throw new IndexOutOfRangeException();
      }
      while (!CAS(ref p.Next, n, n.Next));
    }

    public T this[int index]
    {
      get 
      {
        Node n = this.head.Next;
        while (index != 0 && n != null)
        {
          n = n.Next;
          --index;
        }
        if (n == null)
          throw new IndexOutOfRangeException();

        return n.Item; 
      }
      set
      {
        Node n = this.head.Next;
        while (index != 0 && n != null)
        {
          n = n.Next;
          --index;
        }
        if (n == null)
          throw new IndexOutOfRangeException();

        n.Item = value;
      }
    }

    #endregion

    #region ICollection<T> Members

    public void Add(T item)
    {
      this.PushLast(item);
    }

    public void Clear()
    {
      this.head.Next = null;
    }

    public bool Contains(T item)
    {
      for (Node node = this.head.Next; node != null; node = node.Next)
      {
        if (object.Equals(node.Item, item))
          return true;
      }
      return false;
    }

    public int Count
    {
      get 
      {
        int count = 0;
        for (Node node = this.head.Next; node != null; node = node.Next)
          ++count;

        return count;
      }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public bool Remove(T item)
    {
      Node p;
      Node n;
      do
      {
        p = this.head;
        n = this.head.Next;
        while (n != null && !object.Equals(n.Item, item))
        {
          p = n;
          n = n.Next;
        }

        if (n == null)
          return false;
      }
      while (!CAS(ref p.Next, n, n.Next));
      return true;
    }

    #endregion

    #region IEnumerable<T> Members

    public IEnumerator<T> GetEnumerator()
    {
      return new Enumerator(this);
    }

    #endregion

    private class Node
    {
      public Node Next;
      public T Item;

      public Node(T item)
      {
        this.Item = item;
      }
    }

    private class Enumerator : IEnumerator<T>
    {
      LockFreeStack<T> coll;
      Node node;

      public Enumerator(LockFreeStack<T> coll)
      {
        this.coll = coll;
        this.node = coll.head;
      }

      #region IEnumerator<T> Members

      public T Current
      {
        get 
        {
          if (this.node == null)
            throw new InvalidOperationException();

          return this.node.Item; 
        }
      }

      #endregion

      #region IDisposable Members

      public void Dispose()
      {
        this.coll = null;
        this.node = null;
      }

      #endregion

      #region IEnumerator Members

      object IEnumerator.Current
      {
        get { return this.Current; }
      }

      public bool MoveNext()
      {
        if (this.node == null)
          return false;

        this.node = this.node.Next;
        return this.node != null;
      }

      public void Reset()
      {
        this.node = this.coll.head;
      }

      #endregion
    }

    private Node head;

  }

}
