/*
 * Provides a WPF wait window that runs on its own STA thread with its own dispatcher while a
 * service controller prepares services. The controller drives it through two callbacks:
 * ShowWindow(true) creates the window, ShowWindow(false) closes it, and UpdateStatus forwards text
 * and progress. SetStatus and Close marshal onto the window's dispatcher from any thread. Close
 * also shuts that dispatcher down, which ends the window thread. The two entry points differ in
 * which controller method they call and in whether the dialog may be suppressed.
 */
using System;
using System.Threading;
using System.Windows;
using JetBrains.Annotations;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;


namespace GarmeVan.Shell
{
    public sealed partial class WaitingForServices
    {
        private static readonly TimeSpan AnimationDuration = TimeSpan.FromSeconds(0.25);

        public WaitingForServices()
        {
            // Construction is serialized with any other code that holds the global WPF lock.
            lock (GlobalWpfLock.SyncRoot)
            {
                InitializeComponent();
            }
        }

        public void SetStatus(string text, float progress, float maxProgress)
        {
            if (Dispatcher.CheckAccess())
            {
                // If both progress values are zero, the bar's value and maximum are left as they
                // were, and only the text is updated.
                if (maxProgress != 0 || progress != 0)
                {
                    ProgressBar.Maximum = maxProgress;
                    // A quarter of the bar is always shown as filled: value = 0.25 + 0.75 ×
                    // progress, so progress 0 gives 0.25, 0.5 gives 0.625 and 1 gives 1.0.
                    var offset = .25f;
                    var scale = 1f - offset;
                    var value = offset + scale * progress;
                    ProgressBar.SetPercent(value, AnimationDuration);
                }

                StatusLabel.Content = text;
                // Null or empty text hides both the label and the progress bar.
                StatusLabel.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
                ProgressBar.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // Invoke blocks the caller until the update has run on the window thread.
                Dispatcher.Invoke(() => SetStatus(text, progress, maxProgress), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private static void Close(WaitingForServices waitingForServicesWindow)
        {
            // Null when the window was never shown, for example when the dialog is not allowed.
            if (waitingForServicesWindow == null)
            {
                return;
            }

            if (waitingForServicesWindow.Dispatcher.CheckAccess())
            {
                waitingForServicesWindow.Close();
                // Shutting down the dispatcher ends Dispatcher.Run on the window thread, letting
                // that thread finish.
                waitingForServicesWindow.Dispatcher.InvokeShutdown();
            }
            else
            {
                waitingForServicesWindow.Dispatcher.Invoke(() => Close(waitingForServicesWindow), System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        [PublicAPI]
        public static bool PrepareServices(
            ServiceIsRunningDelegate onServiceIsRunning = null,
            CancellationToken cancellationToken = default)
        {
            // This local is shared by both callbacks and is assigned on the window thread.
            WaitingForServices waitingForServicesWindow = null;

            void ShowWindow(bool windowIsNeeded)
            {
                if (windowIsNeeded)
                {
                    using var waitHandle = new ManualResetEvent(false);

                    var waitingForServicesThread = new Thread(() =>
                    {
                        // Installs a dispatcher context, so async continuations started on this
                        // thread resume on the window's dispatcher.
                        SynchronizationContext.SetSynchronizationContext(
                            new System.Windows.Threading.DispatcherSynchronizationContext(
                                System.Windows.Threading.Dispatcher.CurrentDispatcher));

                        waitingForServicesWindow = new WaitingForServices();
                        waitingForServicesWindow.Show();

                        waitHandle.Set();
                        // Pumps this window's messages and blocks the thread until the dispatcher
                        // is shut down.
                        System.Windows.Threading.Dispatcher.Run();
                    })
                    {
                        Name = "WaitingForServicesWindow"
                    };
                    // WPF windows require an STA thread. The background flag keeps this thread
                    // from holding the process open.
                    waitingForServicesThread.SetApartmentState(ApartmentState.STA);
                    waitingForServicesThread.IsBackground = true;
                    waitingForServicesThread.Start();

                    // Waits until the window exists and is shown, so the local is set before the
                    // controller's next UpdateStatus call.
                    waitHandle.WaitOne();
                }
                else
                {
                    Close(waitingForServicesWindow);
                }
            }

            void UpdateStatus(string text, float progress, float maxProgress)
            {
                // Status updates that arrive before the window exists are dropped.
                if (waitingForServicesWindow != null)
                {
                    waitingForServicesWindow.SetStatus(text, progress, maxProgress);
                }
            }

            // The controller is disposed when this method returns, after service preparation has
            // finished.
            using var controller = new GarmeVanServiceController();
            return controller.PrepareServices(ShowWindow, UpdateStatus, onServiceIsRunning, cancellationToken);
        }

        /// <summary>
        ///     Ensure that all services needed by GarmeVanShell are fully started
        /// </summary>
        public static bool PrepareGarmeVanServices(bool allowWaitDialog = true)
        {
            WaitingForServices waitingForServicesWindow = null;

            void ShowWindow(bool windowIsNeeded)
            {
                // With allowWaitDialog false, a show request falls through to Close, which returns
                // at once because no window was ever created.
                if (windowIsNeeded && allowWaitDialog)
                {
                    using var waitHandle = new ManualResetEvent(false);

                    var waitingForServicesThread = new Thread(() =>
                    {
                        SynchronizationContext.SetSynchronizationContext(
                            new System.Windows.Threading.DispatcherSynchronizationContext(
                                System.Windows.Threading.Dispatcher.CurrentDispatcher));

                        waitingForServicesWindow = new WaitingForServices();
                        waitingForServicesWindow.Show();

                        waitHandle.Set();
                        System.Windows.Threading.Dispatcher.Run();
                    })
                    {
                        Name = "WaitingForServicesWindow"
                    };
                    waitingForServicesThread.SetApartmentState(ApartmentState.STA);
                    waitingForServicesThread.IsBackground = true;
                    waitingForServicesThread.Start();

                    waitHandle.WaitOne();
                }
                else
                {
                    Close(waitingForServicesWindow);
                }
            }

            void UpdateStatus(string text, float progress, float maxProgress)
            {
                if (waitingForServicesWindow != null)
                {
                    waitingForServicesWindow.SetStatus(text, progress, maxProgress);
                }
            }

            using var controller = new GarmeVanServiceController();
            return controller.PrepareGarmeVanServices(ShowWindow, UpdateStatus);
        }
    }
}
