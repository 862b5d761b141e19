/*
 * Hands out async reader-writer locks by key, with one AsyncReaderWriterLock per distinct key,
 * created on first request and kept until Dispose. Read locks on one key may be held together, a
 * write lock on that key is exclusive, and different keys never block each other. Disposing the
 * IDisposable that an acquire method returns releases that lock.
 */
namespace Dralevio.Framework.Concurrency
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.VisualStudio.Threading;

    public class ReaderWriterLockSet<TKey> : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<TKey, AsyncReaderWriterLock> _locks;

        public ReaderWriterLockSet()
        {
            _locks = new ConcurrentDictionary<TKey, AsyncReaderWriterLock>();
        }

        public void Dispose()
        {
            foreach (var rwLock in _locks.Values)
            {
                rwLock.Dispose();
            }
        }

        public async Task<IDisposable> AquireReadLockAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await GetLock(id).ReadLockAsync(cancellationToken);
        }

        public async Task<IDisposable> AquireWriteLockAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await GetLock(id).WriteLockAsync(cancellationToken);
        }

        private static AsyncReaderWriterLock FactoryMethod(TKey _)
        {
            return new AsyncReaderWriterLock();
        }

        private AsyncReaderWriterLock GetLock(TKey id)
        {
            // GetOrAdd may run FactoryMethod more than once when threads race on a new key, but
            // only one lock is stored and every caller receives that one.
            return _locks.GetOrAdd(id, FactoryMethod);
        }
    }
}
