/*
 * Runs asynchronous actions on a given task scheduler while a semaphore caps how many run at once.
 * ExecuteAsync takes a slot, starts the action and returns once a continuation is attached; that
 * continuation frees the slot when the action's task ends and passes any fault to the callback.
 */
using Microsoft;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Framework.Threading
{
    public class AsynchronousExecutor : IExecutor, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SemaphoreSlim semaphore;

        public AsynchronousExecutor(int concurrency)
        {
            Requires.Range(concurrency > 0, nameof(concurrency), "Must be greater than 0.");
            this.semaphore = new SemaphoreSlim(concurrency, concurrency);
        }

        public void Dispose()
        {
            this.semaphore.Dispose();
        }

        public async Task ExecuteAsync(CancellationToken token, TaskScheduler scheduler, Func<Task> action, Action<Exception> propagateErrorCallback)
        {
            // The wait takes no token, so cancellation only applies once a slot is held.
            await semaphore.WaitAsync().ConfigureAwait(false);
            var attached = false;
            try
            {
                // Awaiting StartNew yields the continuation task without awaiting it, so the
                // action may still be running when this method completes.
                await Task.Factory.StartNew(() =>
                {
                    var continuation = action().ContinueWith(e =>
                    {
                        semaphore.Release();
                        if (e.IsFaulted)
                        {
                            // e.Exception is the AggregateException that wraps the action's
                            // errors.
                            propagateErrorCallback(e.Exception);
                        }
                    }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, scheduler);
                    attached = true;
                    return continuation;
                }, token, TaskCreationOptions.None, scheduler);
            }
            catch when (!attached)
            {
                // The task never started, or action threw before returning a task, so no
                // continuation exists to free the slot.
                semaphore.Release();
                throw;
            }
        }
    }
}
