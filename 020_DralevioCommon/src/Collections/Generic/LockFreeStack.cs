/*
 * Keeps items in a singly linked chain behind a sentinel head node, with index 0 as the top. Each
 * change links or unlinks one node by compare-and-swap on one Next field, and redoes its walk if
 * that field changed in between; reads walk the chain without retrying. Push and Pop work at the
 * top, while PushLast and Add append at the far end.
 */
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;


namespace Dralevio.Common.Collections.Generic
{
  public class LockFreeStack<T>
  {
    /// <summary>
    /// True only if location held comparand and now holds newValue, judged by reference equality
    /// with the value CompareExchange returns.
    /// </summary>
    static bool CAS(ref Node location, Node comparand, Node newValue)
    {
      return comparand == Interlocked.CompareExchange(ref location, newValue, comparand);
    }

    public LockFreeStack()
    {
      // Items start at head.Next; the sentinel's own item is never returned.
      this.head = new Node(default(T));
    }

    public void Push(T item)
    {
      Node newNode = new Node(item);
      do
      {
        // The CAS succeeds only if head.Next is still this node; otherwise the loop re-reads the
        // new top.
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
        // If another thread appends first, the CAS against null fails and the walk restarts from
        // head.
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
        // An empty stack returns default(T), which looks the same as a stored default value.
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
      Node node = this.head.Next;
      int index = 0;
      while (node != null && !object.Equals(node.Item, item))
      {
        node = node.Next;
        ++index;
      }
      if (node == null)
        return -1;

      return index;
    }

    public void Insert(int index, T item)
    {
      Node newNode = new Node(item);
      Node previous;
      Node node;
      do
      {
        int i = index;
        previous = this.head;
        node = this.head.Next;
        // Example on A,B,C: index 2 ends with previous B and node C; index 3 ends on null with i
        // at 0 and appends; index 4 throws.
        while (i != 0 && node != null)
        {
          previous = node;
          node = node.Next;
          --i;
        }
        if (node == null && i != 0)
          throw new IndexOutOfRangeException();

        newNode.Next = node;
      }
      while (!CAS(ref previous.Next, node, newNode));
    }

    public void RemoveAt(int index)
    {
      // Index 0 goes through Pop, which returns quietly on an empty list.
      if (index == 0)
      {
        this.Pop();
        return;
      }

      Node previous;
      Node node;
      do
      {
        int i = index;
        previous = this.head;
        node = this.head.Next;
        while (i != 0 && node != null)
        {
          previous = node;
          node = node.Next;
          --i;
        }
        // Example on A,B with index 1: previous is A, node is B, and A.Next becomes null. An index
        // at or past Count throws.
        if (node == null)
          throw new IndexOutOfRangeException();
      }
      while (!CAS(ref previous.Next, node, node.Next));
    }

    public T this[int index]
    {
      get 
      {
        Node node = this.head.Next;
        // An index at or past Count ends on null and throws.
        while (index != 0 && node != null)
        {
          node = node.Next;
          --index;
        }
        if (node == null)
          throw new IndexOutOfRangeException();

        return node.Item; 
      }
      set
      {
        Node node = this.head.Next;
        while (index != 0 && node != null)
        {
          node = node.Next;
          --index;
        }
        if (node == null)
          throw new IndexOutOfRangeException();

        node.Item = value;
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
      // One plain write to head.Next drops every item.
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
        // Counted by a full walk on each call.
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
      Node previous;
      Node node;
      do
      {
        previous = this.head;
        node = this.head.Next;
        // The first match is found by object.Equals; a failed CAS restarts the search from head.
        while (node != null && !object.Equals(node.Item, item))
        {
          previous = node;
          node = node.Next;
        }

        if (node == null)
          return false;
      }
      while (!CAS(ref previous.Next, node, node.Next));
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
        // Starting on the sentinel lets the first MoveNext reach index 0.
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
        // Past the end, node stays null, so later calls return false.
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
