/*
 * Base for helpers that start and stop a Windows process or window. It gives subclasses polling,
 * waiting for a process to exit, and window lookup, and passes log entries to subscribers through
 * LogGenerated. Subclasses implement Start, Exit and IsStarted, and call OnLogGenerated to report
 * progress.
 */
using GarmeVan.Common.Contracts.Logger;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace GarmeVan.Common.JsonRpc
{
    internal abstract class GarmeVanProcess : ILogGenerator
    {
        protected static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds (20);

        protected static readonly TimeSpan DefaultDelay = TimeSpan.FromMilliseconds (100);

        public event LogGeneratedEventHandler LogGenerated;

        public abstract bool IsStarted { get; }

        public abstract Task Exit ();

        public abstract Task Start ();

        protected static HWND FindUntitledWindow ()
        {
            // An empty title makes FindWindow match only windows whose title is empty, whereas the
            // null title below matches a window of that class with any title.
            return User32.FindWindow ("WINDOW_CLASS_1", string.Empty);
        }

        protected static HWND FindWindowByClassName ()
        {
            return User32.FindWindow ("WINDOW_CLASS_2", null);
        }

        /// <summary>
        /// Null arguments fall back to the defaults. The check runs before any delay, so a
        /// condition that is already true returns at once. With the defaults of 20 s and 100 ms,
        /// the check runs about 200 times before false is returned.
        /// </summary>
        protected async Task<bool> WaitUntil (Func<bool> check, TimeSpan? timeout, TimeSpan? delay)
        {
            timeout = timeout ?? DefaultTimeout;
            delay = delay ?? DefaultDelay;
            DateTime start = DateTime.UtcNow;

            while (!check ())
            {
                TimeSpan elapsed = DateTime.UtcNow - start;
                // The deadline is tested only after a failed check, so the last check can run just
                // past the timeout.
                if (elapsed > timeout)
                {
                    return false;
                }

                await Task.Delay (delay.Value).ConfigureAwait (false);
            }

            return true;
        }

        protected void OnLogGenerated (LogEntry logEntry)
        {
            LogGenerated?.Invoke (logEntry);
        }

        protected Task<bool> WaitForProcessExit (int processId, TimeSpan timeout)
        {
            return Task.Run (() =>
            {
                try
                {
                    using (Process process = Process.GetProcessById (processId))
                    {
                        return process.WaitForExit ((int)timeout.TotalMilliseconds);
                    }
                }
                catch
                {
                    // Any failure to find or wait on the process, such as an id that no longer
                    // exists, counts as exited and gives true. False means only that the process
                    // was still alive when the timeout ran out.
                    return true;
                }
            });
        }
    }
}
