/*
 * A base for printer queue monitors. It keeps a table of PrintJob objects keyed by spooler job id,
 * feeds them notification data and re-raises their events. Subclasses own the wait loop: they open
 * the printer, register for job changes with CreateJobNotifyFields, and call HandleNotifications
 * each time the change handle signals. HandleNotifications reads the pending data and re-requests
 * a full refresh if the spooler discarded some. It then groups the job records by id and either
 * updates the matching PrintJob or creates one and raises JobCreated. SyncRoot guards the table,
 * and events are raised outside the lock.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Printers;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace GarmeVan.Modules.Printers.PrintJobs
{
    public abstract class PrintQueueMonitorBase : System.IDisposable
    {
        /// <summary>
        /// A Flags value in PRINTER_NOTIFY_INFO that marks the data as incomplete, so it must be
        /// fetched again with the refresh option.
        /// </summary>
        private const uint PRINTER_NOTIFY_INFO_DISCARDED = 1;

        /// <summary>
        /// Maps a job id to its job object. Entries are added in HandleNotifications and removed by
        /// reference in OnJobDeleted. It is read and written only under SyncRoot.
        /// </summary>
        private readonly Dictionary<int, PrintJob> _printJobs = new Dictionary<int, PrintJob>();
        private readonly IPrinter _printer;
        private readonly Printers _printers;
        /// <summary>
        /// Taken from printer.Name at construction. Subclasses pass it to OpenPrinter.
        /// </summary>
        protected readonly string SpoolerName;
        protected readonly object SyncRoot = new object();

        protected PrintQueueMonitorBase(Printers printers, IPrinter printer)
        {
            _printer = printer;
            _printers = printers;
            SpoolerName = printer.Name;
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while notifications keep
        /// changing the table.
        /// </summary>
        public IPrintJob[] Jobs
        {
            get
            {
                lock (SyncRoot)
                {
                    return _printJobs.Values.ToArray<IPrintJob>();
                }
            }
        }

        /// <summary>
        /// Disposing only stops monitoring. The job objects and their event subscriptions stay in
        /// the table.
        /// </summary>
        public void Dispose()
        {
            StopMonitoring();
        }

        public abstract void StartMonitoring();
        protected abstract void StopMonitoring();

        public event JobChangedEventHandler JobChanged;

        public event JobCreatedEventHandler JobCreated;

        public event JobDeletedEventHandler JobDeleted;

        public event JobCompletedEventHandler JobCompleted;

        /// <summary>
        /// Collects printer-level fields such as names, port, driver, status, job count and page
        /// and byte totals, built the same way as the job field list below.
        /// </summary>
        internal PrinterNotifyOptionsBuilder CreatePrinterNotifyFields()
        {
            var info = new PrinterNotifyOptionsBuilder();
            // printer setting
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_SERVER_NAME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PRINTER_NAME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_SHARE_NAME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PORT_NAME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_DRIVER_NAME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_COMMENT);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_LOCATION);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_SEPFILE);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PRINT_PROCESSOR);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PARAMETERS);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_DATATYPE);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_ATTRIBUTES);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PRIORITY);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_DEFAULT_PRIORITY);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_START_TIME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_UNTIL_TIME);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_STATUS_STRING);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_CJOBS);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_AVERAGE_PPM);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_TOTAL_PAGES);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_PAGES_PRINTED);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_TOTAL_BYTES);
            info.AddField(PRINTER_NOTIFY_FIELD.PRINTER_NOTIFY_FIELD_BYTES_PRINTED);

            return info;
        }

        /// <summary>
        /// The job fields requested alongside PRINTER_CHANGE_JOB. Each returned record carries one
        /// of these fields for one job id, and HandleNotifications groups those records.
        /// </summary>
        internal PrinterNotifyOptionsBuilder CreateJobNotifyFields()
        {
            var info = new PrinterNotifyOptionsBuilder();
            // job setting
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PRINTER_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_MACHINE_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PORT_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_USER_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_NOTIFY_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DATATYPE);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PRINT_PROCESSOR);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PARAMETERS);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DRIVER_NAME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DEVMODE);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_STATUS);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_STATUS_STRING);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_SECURITY_DESCRIPTOR);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_DOCUMENT);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PRIORITY);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_POSITION);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_SUBMITTED);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_START_TIME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_UNTIL_TIME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_TIME);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_TOTAL_PAGES);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_PAGES_PRINTED);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_TOTAL_BYTES);
            info.AddField(JOB_NOTIFY_FIELD.JOB_NOTIFY_FIELD_BYTES_PRINTED);
            return info;
        }



        protected void HandleNotifications(WinSpool.SafeHPRINTERCHANGENOTIFICATION changeHandle, ref PRINTER_NOTIFY_OPTIONS notifyOptions)
        {
            // With no options passed, this just collects the pending change bits and data. A false
            // result means nothing could be read for this signal.
            if (!WinSpool.FindNextPrinterChangeNotification(changeHandle, out var change, System.IntPtr.Zero, out var changeInfo))
            {
                return;
            }
            if (changeInfo.IsNull)
            {
                return;
            }

            var info = (PRINTER_NOTIFY_INFO)changeInfo;
            // When data was discarded, the buffer is freed and the refresh flag is set for exactly
            // one call to get the full current state. The flag is then reset so later calls ask
            // only for changes. Because notifyOptions is passed by ref, the reset reaches the
            // caller's struct.
            if (info.Flags == PRINTER_NOTIFY_INFO_DISCARDED)
            {
                changeInfo.Dispose();
                notifyOptions.Flags = PRINTER_NOTIFY_OPTIONS_FLAG.PRINTER_NOTIFY_OPTIONS_REFRESH;
                var refreshed = WinSpool.FindNextPrinterChangeNotification(changeHandle, out change, notifyOptions, out changeInfo);
                notifyOptions.Flags = default(PRINTER_NOTIFY_OPTIONS_FLAG);

                // A failed or empty refresh ends this pass, and the next signal tries again.
                if (!refreshed || changeInfo.IsNull)
                {
                    changeInfo.Dispose();
                    return;
                }

                info = (PRINTER_NOTIFY_INFO)changeInfo;
            }

            // Any change with none of these job bits set, such as a printer-only change, is
            // ignored.
            const WinSpool.PRINTER_CHANGE JobChanges = WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_ADD_JOB | WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_SET_JOB |
                                                  WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_DELETE_JOB | WinSpool.PRINTER_CHANGE.PRINTER_CHANGE_WRITE_JOB;
            if ((change & JobChanges) == 0)
            {
                changeInfo.Dispose();
                return; // only jobs
            }
            // https://docs.microsoft.com/en-us/windows/win32/printdocs/printer-notify-info-data
            var jobInfo = info.aData.Where(a => a.Type == WinSpool.NOTIFY_TYPE.JOB_NOTIFY_TYPE).GroupBy(a => a.Id);
            foreach (var jobInfoGroup in jobInfo)
            {
                var jobId = (int)jobInfoGroup.Key;
                PrintJob printJob;
                // The lock is held only for the lookup, so job processing and the events it raises
                // run without it.
                lock (SyncRoot)
                {
                    _printJobs.TryGetValue(jobId, out printJob);
                }

                if (printJob != null)
                {
                    printJob.ProcessNotifications(jobInfoGroup.ToArray());
                    continue;
                }

                // The new job is built from its first batch of records. Its handlers are attached
                // before it joins the table, so no later event is missed.
                printJob = new PrintJob(jobId, _printers, _printer, jobInfoGroup.ToArray());
                printJob.Changed += OnJobChanged;
                printJob.Completed += OnJobCompleted;
                printJob.Deleted += OnJobDeleted;
                lock (SyncRoot)
                {
                    _printJobs.Add(jobId, printJob);
                }

                // The sender is the printer this monitor watches.
                JobCreated?.Invoke(_printer, printJob);
            }
            changeInfo.Dispose();
        }

        private void OnJobDeleted(IPrinter printer, IPrintJob job)
        {
            lock (SyncRoot)
            {
                // Entries are matched by reference rather than id. ToList copies the matches first
                // so Remove does not change the dictionary while it is being enumerated.
                foreach (var entry in _printJobs.Where(p => p.Value == job).ToList())
                {
                    _printJobs.Remove(entry.Key);
                }
            }
            // Raised after the lock is released, so subscribers can read Jobs.
            JobDeleted?.Invoke(printer, job);
        }

        private void OnJobCompleted(IPrinter printer, IPrintJob job)
        {
            JobCompleted?.Invoke(printer, job);
        }

        private void OnJobChanged(IPrinter printer, IPrintJob job)
        {
            JobChanged?.Invoke(printer, job);
        }

        /// <summary>
        /// Lets a raw spooler notification handle be used as a WaitHandle so it can be awaited.
        /// Whether disposal closes the handle depends on the SafeWaitHandle passed in.
        /// </summary>
        internal sealed class NotificationWaitHandle : System.Threading.WaitHandle
        {
            public NotificationWaitHandle(Microsoft.Win32.SafeHandles.SafeWaitHandle handle)
            {
                SafeWaitHandle = handle;
            }
        }
    }
}
