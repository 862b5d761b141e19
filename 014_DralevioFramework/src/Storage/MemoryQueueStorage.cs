/*
 * A bounded in-memory first-in-first-out queue that stamps each enqueued item with an increasing
 * version number. A consumer peeks a batch, receives the version of the last item in it, and
 * removes everything up to that version once the batch is processed. Items enqueued in the
 * meantime therefore stay in the queue. When the queue is full, enqueuing drops the oldest item.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#endregion

namespace Dralevio.Framework.Storage
{
    public class MemoryQueueStorage<T> : IQueueStorage<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly LinkedList<QueueItem>  _queue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int                    _maxItemCount;


        /// <summary>
        /// Last version handed out. It wraps from int.MaxValue back to 1.
        /// </summary>
        private int _version;

        private struct QueueItem
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public T     Item;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int   Version;
        }

        public MemoryQueueStorage(int maxItemCount)
        {
            _maxItemCount = maxItemCount;

            _queue = new LinkedList<QueueItem>();
        }

        /// <summary>
        /// Read without taking the lock.
        /// </summary>
        public int Count => _queue.Count;

        public IEnumerable<T> Peek(int recommendedCount, out int maxVersion)
        {
            Microsoft.Requires.Range(recommendedCount > 0, nameof(recommendedCount), "Can't be <= 0.");

            lock (_queue)
            {
                if (Count == 0)
                {
                    maxVersion = 0;
                    return Enumerable.Empty<T>();
                }

                // Batch size is the smaller of recommendedCount and the queue length. For example,
                // asking for 10 with 4 items queued returns 4.
                var items = new T[recommendedCount < _queue.Count ? recommendedCount : _queue.Count];

                var node = _queue.First;

                var previousNode = node;

                // Walks from the oldest item. previousNode ends on the last copied node, whose
                // version becomes maxVersion.
                for (var i = 0; i < items.Length; i++)
                {
                    items[i]     = node.Value.Item;
                    previousNode = node;
                    node = node.Next;
                }

                // ReSharper disable once PossibleNullReferenceException
                maxVersion = previousNode.Value.Version;
                return items;
            }
        }

        public int Remove(int version)
        {
            var removed = 0;
            lock (_queue)
            {
                // Removes from the front while versions are at most the given one. For example,
                // with versions 3, 4 and 5 queued, Remove(4) removes two items and leaves 5.
                while (_queue.Count > 0 && _queue.First.Value.Version <= version)
                {
                    removed++;
                    _queue.RemoveFirst();
                }
            }

            return removed;
        }

        public void Einqueue(T item)
        {
            lock (_queue)
            {
                // At capacity, the oldest item is discarded without notice to make room.
                if (_queue.Count == _maxItemCount)
                {
                    _queue.RemoveFirst();
                }

                // Increments the shared counter and stores its new value in the item in a single
                // expression.
                _queue.AddLast(new QueueItem {Item = item, Version = _version = _version == int.MaxValue ? 1 : _version + 1});
            }
        }
    }
}
