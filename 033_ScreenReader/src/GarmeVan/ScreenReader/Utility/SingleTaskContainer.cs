using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Utility
{
    /// <summary>
    /// Provides a container for a single task.
    /// New requests cancel old requests, but can continue from the point where the old task has cancelled.
    /// </summary>
    public sealed class SingleTaskContainer : IDisposable
    {
        private object taskArgument;

        /// <summary>
        /// For synchronization.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// The current cancellation token source.
        /// </summary>
        private RenewableCancellationTokenSource runningTaskCancellationTokenSource = new RenewableCancellationTokenSource();
        /// <summary>
        /// The current running task.
        /// </summary>
        private Task runningTask = Task.CompletedTask;
        /// <summary>
        /// The linked token source created for the task being queued, if any.
        /// </summary>
        private CancellationTokenSource pendingLinkedTokenSource;

        /// <summary>
        /// Gets the currently running task.
        /// </summary>
        public Task CurrentTask
        {
            get
            {
                lock (this.sync)
                {
                    return this.runningTask;
                } // lock
            }
        }

        #region Run

        /// <summary>
        /// Queues a new task while maintaining information about the previous run, if any.
        /// </summary>
        /// <param name="creator">
        /// The method to invoke once the container is invoked. A cancellation token will be passed to your creator method.
        /// </param>
        /// <param name="options">Options pertaining to the call. May be <see langword="null"/>.</param>
        /// <returns>The newly started task, or the running task if no task was started.</returns>
        public Task Run(SingleTaskCreator creator, SingleTaskContainerRunOptions options = null)
        {
            return this.RunInternal(creator, options);
        }

        /// <summary>
        /// Queues a new task while maintaining information about the previous run, if any.
        /// </summary>
        /// <param name="creator">
        /// The method to invoke once the container is invoked.
        /// </param>
        /// <param name="options">Options pertaining to the call. May be <see langword="null"/>.</param>
        /// <returns>The newly started task, or the running task if no task was started.</returns>
        private Task RunInternal(SingleTaskCreator creator, SingleTaskContainerRunOptions options)
        {
            lock (this.sync) // sync access to the queue
            {
                if (!this.TryGetCancellationToken(options, out var cancellationToken))
                {
                    return this.runningTask;
                }

                // Replace currently running task with a task that starts after the running task has finished
                this.runningTask = this.runningTask.ContinueWith(_ => creator(cancellationToken), cancellationToken, TaskContinuationOptions.LazyCancellation, TaskScheduler.Current).Unwrap();
                this.DisposeLinkedTokenSourceWhenDone(this.runningTask);

                return this.runningTask;
            } // lock
        } // method RunInternal

        /// <summary>
        /// Queues a new task that returns a result while maintaining information about the previous run, if any.
        /// </summary>
        private Task<T> RunInternal<T>(SingleTaskCreator<T> taskCreator, SingleTaskContainerRunOptions options)
        {
            lock (this.sync) // sync access to the queue
            {
                if (!this.TryGetCancellationToken(options, out var cancellationToken))
                {
                    return null;
                }

                // Replace currently running task with a task that starts after the running task has finished
                Task<T> task = this.runningTask.ContinueWith(_ => taskCreator(cancellationToken), cancellationToken, TaskContinuationOptions.LazyCancellation, TaskScheduler.Current).Unwrap();
                this.runningTask = task;
                this.DisposeLinkedTokenSourceWhenDone(task);

                return task;
            } // lock
        } // method RunInternal

        /// <summary>
        /// Grabs a new token from source (hence cancelling any previous token) IF predicate conditions are met.
        /// </summary>
        private bool TryGetCancellationToken(SingleTaskContainerRunOptions options, out CancellationToken cancellationToken)
        {
            cancellationToken = default;

            if (options != null)
            {
                if (!this.runningTask.IsCompleted)
                {
                    // It's impossible to interrupt a running task,
                    // therefore: if ReturnRunningTaskIfNotFree == true,
                    // don't start a new one.
                    if (options.ReturnRunningTaskIfNotFree.GetValueOrDefault())
                    {
                        // We're not going to start a new task,
                        // so nobody needs the cancellation token.
                        return false;
                    }

                    // Same, but with test for specific argument
                    if (options.ReturnRunningTaskIfEqual != null)
                    {
                        if (Equals(options.ReturnRunningTaskIfEqual, this.taskArgument))
                        {
                            return false;
                        }
                    }
                }

                this.taskArgument = options.ReturnRunningTaskIfEqual;
            }

            if (this.runningTaskCancellationTokenSource == null)
            {
                return false;
            }

            cancellationToken = this.runningTaskCancellationTokenSource.New();

            // token source needed?
            if (options != null && options.CancellationToken != CancellationToken.None)
            {
                // Obtain a new cancellation token source that will stop the task when a new token source (from another call) is obtained,
                // or when the user's CancellationToken is cancelled.
                this.pendingLinkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, options.CancellationToken);
                cancellationToken = this.pendingLinkedTokenSource.Token;
            }

            return true;
        } // method TryGetCancellationToken

        /// <summary>
        /// Disposes the linked token source of the queued task, if any, once that task has finished.
        /// </summary>
        private void DisposeLinkedTokenSourceWhenDone(Task task)
        {
            var linkedTokenSource = this.pendingLinkedTokenSource;
            this.pendingLinkedTokenSource = null;
            if (linkedTokenSource != null)
            {
                task.ContinueWith(_ => linkedTokenSource.Dispose(), TaskScheduler.Default);
            }
        }

        #endregion Run


        /// <summary>
        /// Attempts to cancel the current task. If the task has been queued but not yet started, calling this method will stop it from ever starting.
        /// </summary>
        public void Cancel()
        {
            lock (this.sync) // use same sync as rest of class, even though we call a thread-safe method.
            {
                this.runningTaskCancellationTokenSource?.Cancel();
            } // lock(this.sync)
        }

        public void Dispose()
        {
            lock (this.sync)
            {
                // null if already disposed
                if (this.runningTaskCancellationTokenSource == null)
                {
                    return;
                }

                // Dispose one last time
                this.runningTaskCancellationTokenSource.Cancel();
                this.runningTaskCancellationTokenSource.Dispose();

                // Indicate subscribers that it has been disposed
                this.runningTaskCancellationTokenSource = null;
            } // lock(this.sync)
        }
    } // class SingleTaskContainer
} // namespace
