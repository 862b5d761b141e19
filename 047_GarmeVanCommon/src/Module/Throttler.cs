/*
 * Limits how often actions run: the first call runs its action at once on the caller's thread and,
 * for a positive throttleTime, opens a window of that length. Calls arriving inside the window
 * replace a single stored action instead of running, and when the Task.Delay continuation fires,
 * the latest stored action runs once under the lock. InvokeAsync returns a task per call; a
 * superseded call's task completes with the task of the call that replaced it. Dispose drops the
 * stored action and cancels the pending task.
 */
using System;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module
{
    public class Throttler : IDisposable
    {
        private readonly TimeSpan throttleTime;

        private readonly object throttleLock = new object();

        private bool isThrottled;

        private Action nextAction;

        private TaskCompletionSource<object> pendingTcs;

        public Throttler(TimeSpan throttleTime)
        {
            this.throttleTime = throttleTime;
        }

        public Task InvokeAsync(Action action)
        {
            var tcs = new TaskCompletionSource<object>();

            lock(throttleLock)
            {
                // Inside a window the new call becomes the stored one. Example: calls A, B and C
                // within one window; A runs now, B's task is chained to C's, and C runs when the
                // window ends, completing both.
                if (isThrottled)
                {
                    var previous = pendingTcs;
                    pendingTcs = tcs;
                    if (previous != null)
                    {
                        CompleteWith(previous, tcs.Task);
                    }
                    nextAction = () =>
                    {
                        try
                        {
                            action();
                            tcs.SetResult(null);
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    };
                    return tcs.Task;
                }

                // A zero throttleTime never throttles, so every call runs immediately.
                isThrottled = throttleTime.TotalMilliseconds != 0;
            }
            if (throttleTime.TotalMilliseconds > 0)
            {
                // The trailing action runs without opening a new window, so a call made right
                // after it runs immediately.
                Task.Delay(throttleTime).ContinueWith(t =>
                    {
                        lock(throttleLock)
                        {
                            isThrottled = false;
                            if (nextAction != null)
                            {
                                nextAction();
                                nextAction = null;
                                pendingTcs?.TrySetResult(null);
                                pendingTcs = null;
                            }
                        }
                    }
                );
            }
            // The action runs outside the lock; its exception is not rethrown but stored in the
            // returned task.
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
            return tcs.Task;
        }

        public void Invoke(Action action)
        {
            lock (throttleLock)
            {
                if (isThrottled)
                {
                    // No task is kept here, so the caller cannot observe whether or when the
                    // stored action runs.
                    nextAction = action;
                    return;
                }

                isThrottled = throttleTime.TotalMilliseconds != 0;
            }
            if (throttleTime.TotalMilliseconds > 0)
            {
                Task.Delay(throttleTime).ContinueWith(t =>
                   {
                       lock (throttleLock)
                       {
                           isThrottled = false;
                           if (nextAction != null)
                           {
                               nextAction();
                               nextAction = null;
                               pendingTcs?.TrySetResult(null);
                               pendingTcs = null;
                           }
                       }
                   }
                );
            }

            // Unlike InvokeAsync, an exception from the action propagates to the caller.
            action();
        }

        /// <summary>
        /// Does not stop a pending delay; its continuation then finds nothing stored and only
        /// clears the flag.
        /// </summary>
        public void Dispose()
        {
            lock (throttleLock)
            {
                nextAction = null;
                pendingTcs?.TrySetCanceled();
                pendingTcs = null;
            }
        }

        /// <summary>
        /// Copies the outcome of source onto target, including faults and cancellation; the Try
        /// methods keep an already completed target from throwing.
        /// </summary>
        private static void CompleteWith(TaskCompletionSource<object> target, Task source)
        {
            source.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    target.TrySetException(t.Exception.InnerExceptions);
                }
                else if (t.IsCanceled)
                {
                    target.TrySetCanceled();
                }
                else
                {
                    target.TrySetResult(null);
                }
            });
        }
    }
}
