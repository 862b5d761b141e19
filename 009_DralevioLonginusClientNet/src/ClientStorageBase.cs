/*
 * Holds a bounded first-in-first-out queue of T and locks on the queue itself for every change and
 * read. Enqueue adds an item under the lock, evicts the oldest entries beyond capacity and calls
 * OnChanged, then raises ItemAdded outside the lock and returns the handlers' task. Consumers peek
 * with TryGetFirst and later pass the same instances to Remove. Subclasses override OnChanged,
 * which runs inside the lock.
 */
namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using JetBrains.Annotations;

    using Microsoft;

    using Dralevio.Common;
    using Dralevio.Framework;

    public class ClientStorageBase<T> : IEnumerable<T> where T:class
    {
        [NotNull]
        protected readonly Queue<T> list=new Queue<T>();

        private int maxCount;

        public ClientStorageBase(int maxCapacity)
        {
            this.maxCount = maxCapacity;
        }

        [NotNull]
        public event Func<object,EventArgs<T>, Task> ItemAdded;

        public bool IsEmpty => this.list.Count == 0;

        public bool TryGetFirst(out T item)
        {
            lock(this.list)
                item = this.list.Count > 0 ? this.list.ElementAt(0) : null;

            return item != null;
        }

        public bool TryGetFirst(int count, out IEnumerable<T> item)
        {
            lock(this.list)
                item = this.list.Count > 0 ? this.list.Take(count).ToArray() : Enumerable.Empty<T>();

            return item.Any();
        }

        public void Remove([NotNull] T item)
        {
            lock(this.list)
            {
                // Removal is by reference and only from the head, so an item that was already
                // evicted by capacity is ignored.
                if(this.list.Count > 0 && ReferenceEquals(this.list.Peek(), item))
                {
                    this.list.Dequeue();
                    this.OnChanged();
                }
            }
        }

        public void Remove([NotNull] IEnumerable<T> items)
        {
            lock (this.list)
            {
                bool changed = false;
                foreach (var item in items)
                {
                    // Each item is compared with the current head, so order matters: with queue
                    // [a,b,c], items [a,b] removes both, while [b,a] skips b and removes a,
                    // leaving [b,c].
                    if (this.list.Count > 0 && ReferenceEquals(this.list.Peek(), item))
                    {
                        this.list.Dequeue();
                        changed = true;
                    }
                }
                if (changed)
                    this.OnChanged();
            }
        }

        public virtual void OnChanged()
        {
        }

        public Task Enqueue([NotNull] T item)
        {
            this.EnqueueInternal(item);
            return this.ItemAdded.SafeWhenInvokeAll(this, new EventArgs<T>(item));
        }

        private void EnqueueInternal([NotNull] T item)
        {
            Requires.NotNull(item, nameof(item));

            lock(this.list)
            {
                this.list.Enqueue(item);

                // With capacity 3, a fourth add evicts the oldest item, and with capacity 0 or
                // less each add empties the queue.
                while(this.list.Count > this.maxCount)
                    this.list.Dequeue();

                this.OnChanged();
            }
        }

        [NotNull]
        public IEnumerator<T> GetEnumerator()
        {
            lock(this.list)
                return ((IEnumerable<T>)this.list.ToArray()).GetEnumerator();
        }

        [NotNull]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
