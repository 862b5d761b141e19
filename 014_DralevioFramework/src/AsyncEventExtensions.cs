/*
 * Calls every handler in a multicast delegate that returns Task, passing the same arguments to
 * each, and gathers the tasks they return. For each arity from zero to four arguments there are
 * three layers: InvokeAll yields the task array, WhenInvokeAll combines that array with
 * Task.WhenAll, and SafeWhenInvokeAll returns an already completed task for a null delegate before
 * deferring to WhenInvokeAll. Handlers start in invocation-list order, and each runs synchronously
 * up to its first await before the next one is called.
 */
using Microsoft;

namespace Dralevio.Framework
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public static class AsyncEventExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null delegate; with three subscribed handlers the
        /// result holds three tasks, in subscription order.
        /// </summary>
        public static Task[] InvokeAll(this Func<Task> @this)
        {
            Requires.NotNull(@this, nameof(@this));
            // ToArray forces the Select to run now, so every handler is started before the method
            // returns; a handler that throws before returning its task stops the enumeration and
            // the exception leaves this method, so later handlers are not called.
            return @this.GetInvocationList()
                .Select(e => (e as Func<Task>)())
                .ToArray();
        }

        /// <summary>
        /// Each handler receives the same arg1 value; for a reference type they share one object,
        /// so changes one handler makes are visible to the handlers called after it.
        /// </summary>
        public static Task[] InvokeAll<T>(this Func<T, Task> @this, T arg1)
        {
            Requires.NotNull(@this, nameof(@this));
            return @this.GetInvocationList()
                .Select(e => (e as Func<T, Task>)(arg1))
                .ToArray();
        }

        public static Task[] InvokeAll<T1, T2>(this Func<T1, T2, Task> @this, T1 arg1, T2 arg2)
        {
            Requires.NotNull(@this, nameof(@this));
            return @this.GetInvocationList()
                .Select(e => (e as Func<T1, T2, Task>)(arg1, arg2))
                .ToArray();
        }

        public static Task[] InvokeAll<T1, T2, T3>(this Func<T1, T2, T3, Task> @this, T1 arg1, T2 arg2, T3 arg3)
        {
            Requires.NotNull(@this, nameof(@this));
            return @this.GetInvocationList()
                .Select(e => (e as Func<T1, T2, T3, Task>)(arg1, arg2, arg3))
                .ToArray();
        }

        public static Task[] InvokeAll<T1, T2, T3, T4>(this Func<T1, T2, T3, T4, Task> @this, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Requires.NotNull(@this, nameof(@this));
            return @this.GetInvocationList()
                .Select(e => (e as Func<T1, T2, T3, T4, Task>)(arg1, arg2, arg3, arg4))
                .ToArray();
        }

        /// <summary>
        /// The combined task completes when every handler task has finished, and faults with the
        /// exceptions of all failed handlers if any failed.
        /// </summary>
        public static Task WhenInvokeAll(this Func<Task> @this)
        {
            Requires.NotNull(@this, nameof(@this));
            return Task.WhenAll(@this.InvokeAll());
        }

        public static Task WhenInvokeAll<T>(this Func<T, Task> @this, T arg1)
        {
            Requires.NotNull(@this, nameof(@this));
            return Task.WhenAll(@this.InvokeAll(arg1));
        }

        public static Task WhenInvokeAll<T1, T2>(this Func<T1, T2, Task> @this, T1 arg1, T2 arg2)
        {
            Requires.NotNull(@this, nameof(@this));
            return Task.WhenAll(@this.InvokeAll(arg1, arg2));
        }

        public static Task WhenInvokeAll<T1, T2, T3>(this Func<T1, T2, T3, Task> @this, T1 arg1, T2 arg2, T3 arg3)
        {
            Requires.NotNull(@this, nameof(@this));
            return Task.WhenAll(@this.InvokeAll(arg1, arg2, arg3));
        }

        public static Task WhenInvokeAll<T1, T2, T3, T4>(this Func<T1, T2, T3, T4, Task> @this, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Requires.NotNull(@this, nameof(@this));
            return Task.WhenAll(@this.InvokeAll(arg1, arg2, arg3, arg4));
        }

        /// <summary>
        /// Unlike WhenInvokeAll, tolerates an event with no subscribers, whose delegate is null, by
        /// returning Task.CompletedTask instead of throwing.
        /// </summary>
        public static Task SafeWhenInvokeAll(this Func<Task> @this)
        {
            if (@this == null)
            {
                return Task.CompletedTask;
            }

            return @this.WhenInvokeAll();
        }

        public static Task SafeWhenInvokeAll<T>(this Func<T, Task> @this, T arg1)
        {
            if (@this == null)
            {
                return Task.CompletedTask;
            }

            return @this.WhenInvokeAll(arg1);
        }

        public static Task SafeWhenInvokeAll<T1, T2>(this Func<T1, T2, Task> @this, T1 arg1, T2 arg2)
        {
            if (@this == null)
            {
                return Task.CompletedTask;
            }

            return @this.WhenInvokeAll(arg1, arg2);
        }

        public static Task SafeWhenInvokeAll<T1, T2, T3>(this Func<T1, T2, T3, Task> @this, T1 arg1, T2 arg2, T3 arg3)
        {
            if (@this == null)
            {
                return Task.CompletedTask;
            }

            return @this.WhenInvokeAll(arg1, arg2, arg3);
        }

        public static Task SafeWhenInvokeAll<T1, T2, T3, T4>(this Func<T1, T2, T3, T4, Task> @this, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (@this == null)
            {
                return Task.CompletedTask;
            }

            return @this.WhenInvokeAll(arg1, arg2, arg3, arg4);
        }
    }
}
