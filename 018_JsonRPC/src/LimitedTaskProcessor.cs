/*
 * Runs delegates on the thread pool, with a semaphore capping how many run at once. Each call
 * returns a task that mirrors the delegate's result, fault or cancellation. Enqueue waits
 * asynchronously for a slot, starts the work with Task.Run, and frees the slot only after the
 * outcome has been copied to the returned task. CurrentTask holds the forwarding task of the work
 * started most recently.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRPC
{
    public class LimitedTaskProcessor : ITaskProcessor
    {
        public Task CurrentTask { get; private set; } = Task.CompletedTask;

        private readonly SemaphoreSlim semaphore;
        private readonly string name;

        public LimitedTaskProcessor(string name, int maxNumberOfConcurrentTasks = 1)
        {
            this.name = name;
            // At Int32.MaxValue no semaphore is made and work starts at once without limit; the
            // default of 1 runs work strictly one at a time.
            if (maxNumberOfConcurrentTasks < Int32.MaxValue)
            {
                this.semaphore = new SemaphoreSlim(maxNumberOfConcurrentTasks);
            }
        }

        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Wraps the action as a Func returning true so both overloads share one path; the returned
        /// Task&lt;bool&gt; is exposed as a plain Task.
        /// </summary>
        public Task Enqueue(System.Action action, CancellationToken ct = default(CancellationToken))
            => this.Enqueue(() => { action(); return true; }, ct);

        public Task<T> Enqueue<T>(System.Func<T> action, CancellationToken ct = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<T>();

            void handler(Task wait)
            {
                // Cancellation during the wait means no slot was taken, so the result is cancelled
                // without calling Release.
                if (wait.IsCanceled)
                {
                    tcs.SetCanceled();
                    return;
                }

                Task task;
                try
                {
                    this.CurrentTask = task = enqueueInternal();
                }
                catch
                {
                    // If starting the work throws synchronously, the slot is given back before
                    // rethrowing so it is not lost.
                    this.semaphore.Release();
                    throw;
                }

                // Released after the forwarding continuation finishes, so the next queued item
                // starts only once this result is set.
                task.ContinueWith(done => this.semaphore.Release(), TaskScheduler.Default);
            }

            Task enqueueInternal()
            {
                return Task.Run(action, ct).ContinueWith(t =>
                       {
                           if (t.IsFaulted)
                           {
                               // Passing InnerExceptions makes the returned task fault with the
                               // delegate's own exceptions rather than one extra
                               // AggregateException layer.
                               tcs.SetException(t.Exception.InnerExceptions);
                           }
                           else if (t.IsCanceled)
                           {
                               tcs.SetCanceled();
                           }
                           else
                           {
                               tcs.SetResult(t.Result);
                           }
                       }, TaskScheduler.Default);
            }

            if (this.semaphore == null)
            {
                this.CurrentTask = enqueueInternal();
            }
            else
            {
                this.semaphore.WaitAsync(ct).ContinueWith(handler, TaskScheduler.Default);
            }

            return tcs.Task;
        }
    }
}
