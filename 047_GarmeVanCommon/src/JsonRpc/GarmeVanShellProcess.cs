/*
 * Manages a custom shell window that registers itself as the desktop shell. Start creates the
 * window from an injected factory, and Exit disposes it. Start retries registration once per
 * second until it succeeds or the base default timeout passes, and logs each outcome through the
 * inherited event. IsStarted follows the real system state: it is true only while the window
 * handle equals the handle Windows reports as the shell window.
 */
using NativeWin32;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Shell.CustomShell;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using static NativeWin32.NativeMethods;

namespace GarmeVan.Common.JsonRpc
{
    internal sealed class GarmeVanShellProcess : GarmeVanProcess
    {
        /// <summary>
        /// Invoked on every Start that finds the shell not started, so each restart gets a fresh
        /// window instance.
        /// </summary>
        private readonly Func<ICustomShellWindow> customShellFactory;

        private static readonly TimeSpan shellWaitInterval = TimeSpan.FromSeconds (1);

        private ICustomShellWindow customShellWindow;

        public GarmeVanShellProcess (Func<ICustomShellWindow> customShellFactory)
        {
            this.customShellFactory = customShellFactory;
        }

        public ICustomShellWindow CustomShellWindow { get => customShellWindow; private set => customShellWindow = value; }

        public override bool IsStarted
        {
            get
            {
                // Comparing with GetShellWindow means a window that was created but never gained
                // shell status, or lost it, counts as not started.
                return CustomShellWindow is not null && CustomShellWindow.Handle != IntPtr.Zero &&
                    (IntPtr)CustomShellWindow.Handle == GetShellWindow ();
            }
        }

        public override async Task Start ()
        {
            if (IsStarted)
            {
                return;
            }

            // A leftover window that is not the current shell is disposed before a new one is
            // made, so only one instance is held.
            if (CustomShellWindow is not null)
            {
                var logEntry = LogEntry.Debug (MName.ss0kW5IgOYU(), MName.ss0kpAIZ6iFBAyx (), LogType.GarmeVanGeneric);
                OnLogGenerated (logEntry);
                CustomShellWindow?.Dispose ();
            }

            CustomShellWindow = customShellFactory?.Invoke ();

            //Start Shell process
            bool result = await WaitUntil (() =>
            {
                return CustomShellWindow.RegisterAsShell ();
            }, timeout: null, delay: shellWaitInterval).ConfigureAwait(false);

            if (!result)
            {
                LogEntry logEntry = LogEntry.Debug (MName.ss0kpSQftxdT(), MName.ss0kpAIZ6iFBAyx (), LogType.GarmeVanGeneric);
                OnLogGenerated (logEntry);
                throw new TimeoutException (MName.ss0ki6nt59ET());
            }

            var log = LogEntry.Debug (MName.ss0kZHnsPOCs(), MName.ss0kpAIZ6iFBAyx (), LogType.GarmeVanGeneric);
            OnLogGenerated (log);
        }

        public override Task Exit ()
        {
            // IsStarted needs a window, so this returns early only when no window is held. A held
            // window is disposed even if it is not the shell.
            if (!IsStarted && CustomShellWindow is null)
            {
                return Task.CompletedTask;
            }

            var log = LogEntry.Debug(MName.ss0kMMjBCAtC(), MName.ss0kpAIZ6iFBAyx (), LogType.GarmeVanGeneric);
            OnLogGenerated (log);
            CustomShellWindow?.Dispose ();
            CustomShellWindow = null;

            return Task.CompletedTask;
        }

        private bool RegisterShell ()
        {
            return CustomShellWindow.RegisterAsShell ();
        }
    }
}
