/*
 * Turns the hooks of AsyncStartAndStopStateMachine into events. Start, Stop and ReportError call
 * the base-class transitions, and the base's OnStart, OnStop and OnError hooks raise Starting,
 * Stopping and ErrorReceived. Starting and Stopping handlers get an AsyncEventArgs and may put a
 * Task on it, and the hook hands that Task back to the base class. Subscribing and unsubscribing
 * use lock-free compare-and-swap loops, so handlers can be added from several threads without a
 * lock.
 */
using System.Threading.Tasks;

namespace GarmeVan.Common
{
    public class EventControlledAsyncStartAndStopStateMachine : AsyncStartAndStopStateMachine
    {
        public delegate void AsyncEventHandler(AsyncEventArgs args);
        public delegate void ExceptionEventHandler(System.Exception exception);
        public delegate void VoidEventHandler();

        /// <summary>
        /// Task starts as an already completed task, so a hook with no subscribers, or with
        /// handlers that set nothing, returns a finished task. With several handlers, each
        /// assignment overwrites the one before, and only the last handler's Task is returned.
        /// </summary>
        public class AsyncEventArgs
        {
            Task task = Task.CompletedTask;

            public AsyncEventArgs()
            { }

            public Task Task
            {
                get => task;
                set => task = value;
            }
        }

        /// <summary>
        /// Backing delegates for the three events. They are only ever replaced as a whole, never
        /// changed in place, because delegates are immutable.
        /// </summary>
        AsyncEventHandler startingEventHandler;
        AsyncEventHandler stoppingEventHandler;
        ExceptionEventHandler receivedErrorEventHandler;

        public event AsyncEventHandler Starting
        {
            add
            {
                AsyncEventHandler compare;
                AsyncEventHandler spinWait = startingEventHandler;
                // The new combined delegate is built from a snapshot and stored only if the field
                // still holds that snapshot. If another thread changed the field in between,
                // CompareExchange returns the newer value and the loop retries with it, so no
                // concurrent subscription is lost.
                do
                {
                    compare = spinWait;
                    var comparand = (AsyncEventHandler)System.Delegate.Combine(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref startingEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
            remove
            {
                AsyncEventHandler compare;
                AsyncEventHandler spinWait = startingEventHandler;
                do
                {
                    compare = spinWait;
                    // Delegate.Remove drops the last matching occurrence. If value is not
                    // subscribed, the comparand equals the snapshot and the loop ends after one
                    // pass.
                    var comparand = (AsyncEventHandler)System.Delegate.Remove(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref startingEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
        }
        public event AsyncEventHandler Stopping
        {
            add
            {
                AsyncEventHandler compare;
                AsyncEventHandler spinWait = stoppingEventHandler;
                do
                {
                    compare = spinWait;
                    var comparand = (AsyncEventHandler)System.Delegate.Combine(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref stoppingEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
            remove
            {
                AsyncEventHandler compare;
                AsyncEventHandler spinWait = stoppingEventHandler;
                do
                {
                    compare = spinWait;
                    var comparand = (AsyncEventHandler)System.Delegate.Remove(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref stoppingEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
        }
        public event ExceptionEventHandler ErrorReceived
        {
            add
            {
                ExceptionEventHandler compare;
                ExceptionEventHandler spinWait = receivedErrorEventHandler;
                do
                {
                    compare = spinWait;
                    var comparand = (ExceptionEventHandler)System.Delegate.Combine(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref receivedErrorEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
            remove
            {
                ExceptionEventHandler compare;
                ExceptionEventHandler spinWait = receivedErrorEventHandler;
                do
                {
                    compare = spinWait;
                    var comparand = (ExceptionEventHandler)System.Delegate.Remove(compare, value);
                    spinWait = System.Threading.Interlocked.CompareExchange(ref receivedErrorEventHandler, comparand, compare);
                }
                while (spinWait != compare);
            }
        }

        public Task Start()
        {
            return SwitchToStartedState();
        }

        public Task Stop()
        {
            return SwitchToStoppedState();
        }

        public Task ReportError(System.Exception exception)
        {
            return SwitchToErrorState(exception);
        }

        protected override Task OnStart()
        {
            var e = new AsyncEventArgs();

            // The null-conditional call reads the field once, so an unsubscribe racing between the
            // check and the call cannot cause a NullReferenceException. Handlers run
            // synchronously, and an exception from one propagates out of OnStart.
            startingEventHandler?.Invoke(e);

            return e.Task;
        }
        protected override Task OnStop()
        {
            var e = new AsyncEventArgs();

            stoppingEventHandler?.Invoke(e);

            return e.Task;
        }
        /// <summary>
        /// Error handlers get no AsyncEventArgs, so they cannot supply a Task for the base class to
        /// wait on.
        /// </summary>
        protected override void OnError(System.Exception exception)
        {
            receivedErrorEventHandler?.Invoke(exception);
        }
    }
}
