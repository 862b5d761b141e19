/*
 * Runs queued work one item at a time. Every Enqueue overload takes a single-count semaphore
 * before it starts, so a generator is only called after the previous item's task has finished.
 * Synchronous delegates are wrapped in Task.Run and routed through the async overloads. Dispose
 * waits until the semaphore is free before disposing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
    public class SingleTaskProcessor : IDisposable
    {
        readonly string name;
        readonly SemaphoreSlim lock_ = new SemaphoreSlim(1);
        public SingleTaskProcessor(string name) { this.name = name; }
        public void Dispose()
        {
            var awaiter = WhenDone();
            awaiter.ContinueWith(_ => lock_.Dispose());
        }

        public async Task WhenDone()
        {
            // waits until the last enqueued task is finished
            await lock_.WaitAsync();
            lock_.Release();
        }

        public async Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
        {
            await lock_.WaitAsync();
            try
            {
                // The generator is called inside the lock, so work that it starts right away still
                // waits for earlier items to finish. The finally releases the lock even if the
                // generator throws or its task faults.
                var task = taskGenerator();
                return await task.ConfigureAwait(false);
            }
            finally
            {
                lock_.Release();
            }
        }

        public async Task Enqueue(Func<Task> taskGenerator)
        {
            await lock_.WaitAsync().ConfigureAwait(false);
            try
            {
                var task = taskGenerator();
                await task.ConfigureAwait(false);
            }
            finally
            {
                lock_.Release();
            }
        }

        public Task Enqueue(Action action)
        {
            return Enqueue(() => Task.Run(action));
        }

        public Task<T> Enqueue<T>(Func<T> action)
        {
            return Enqueue(() => Task.Run(action));
        }
    }
}
