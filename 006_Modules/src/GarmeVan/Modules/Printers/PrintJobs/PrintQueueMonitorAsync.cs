/*
 * Watches one printer's spooler queue for job changes without blocking a thread, by awaiting
 * either the spooler's change-notification handle or a cancellation event. StartMonitoring creates
 * both events under SyncRoot and starts the loop. StartAsync is not awaited, so StartMonitoring
 * returns once the loop reaches its first await. StopMonitoring signals cancellation, waits for
 * the loop to report it has finished, then disposes both events. Each time the change handle
 * signals, the loop hands it to the base class's HandleNotifications.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Printers;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Printers.PrintJobs
{
    public class PrintQueueMonitorAsync : PrintQueueMonitorBase
    {
        public PrintQueueMonitorAsync(Printers printers, IPrinter printer) : base(printers, printer)
        {
        }

        /// <summary>
        /// Set by StopMonitoring to make the loop leave at its next wait.
        /// </summary>
        private System.Threading.ManualResetEvent _cancellationEvent;
        /// <summary>
        /// Set in StartAsync's outer finally whenever the loop ends, including when the printer
        /// cannot be opened, so the wait in StopMonitoring returns.
        /// </summary>
        private System.Threading.ManualResetEvent _finishedEvent;

        public override void StartMonitoring()
        {
            lock (SyncRoot)
            {
                _cancellationEvent = new System.Threading.ManualResetEvent(false);
                _finishedEvent = new System.Threading.ManualResetEvent(false);
                StartAsync();
            }
        }

        protected override void StopMonitoring()
        {
            System.Threading.ManualResetEvent finishedEvent;
            lock (SyncRoot)
            {
                _cancellationEvent?.Set();
                finishedEvent = _finishedEvent;
            }

            // The wait happens outside the lock, because HandleNotifications on the loop side
            // takes SyncRoot and would otherwise block forever.
            finishedEvent?.WaitOne();

            // The events are disposed only after the loop has set the finished event, so the loop
            // never touches a disposed event.
            lock (SyncRoot)
            {
                _finishedEvent?.Dispose();
                _cancellationEvent?.Dispose();

                _finishedEvent = null;
                _cancellationEvent = null;
            }
        }

        private async Task StartAsync()
        {
            try
            {
                if (WinSpool.OpenPrinter(SpoolerName, out var handle, null))
                {
                    try
                    {
                        var notifyInfo = CreateJobNotifyFields();
                        // Default flags request normal updates, not a full refresh.
                        // HandleNotifications switches to refresh only for one call, after data
                        // was discarded.
                        var notifyOptions = PrinterNotifyOptionsBuilder.CreatePrinterNotifyOptions(default(WinSpool.PRINTER_NOTIFY_OPTIONS_FLAG), notifyInfo);
                        var changeHandle = WinSpool.FindFirstPrinterChangeNotification(handle, WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_JOB, default(WinSpool.PRINTER_NOTIFY_CATEGORY), ref notifyOptions);
                        try
                        {
                            // The SafeWaitHandle is created with ownsHandle false, so disposing it
                            // leaves the change handle open. The finally below closes that handle.
                            using var waitHandle = new NotificationWaitHandle(new Microsoft.Win32.SafeHandles.SafeWaitHandle(changeHandle.DangerousGetHandle(), false));
                            // One cancellation task is reused on every pass, so the reference
                            // comparison below matches it.
                            var cancellationTask = _cancellationEvent.ToTask();
                            do
                            {
                                var completedTask = await Task.WhenAny(waitHandle.ToTask(), cancellationTask);

                                if (ReferenceEquals(completedTask, cancellationTask))
                                {
                                    break;
                                }

                                HandleNotifications(changeHandle, ref notifyOptions);
                            } while (true);
                        }
                        finally
                        {
                            WinSpool.FindClosePrinterChangeNotification(changeHandle);
                        }
                    }
                    finally
                    {
                        handle.Dispose();
                    }
                }
            }
            finally
            {
                // Runs after both inner finally blocks have released the spooler handles.
                _finishedEvent.Set();
            }
        }
    }
}
