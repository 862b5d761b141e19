/*
 * Wraps one locally installed printer: it opens its print queue on the shared dispatcher, sets its
 * pause state, and watches the queue through a PrintQueueMonitor whose job events it filters and
 * passes on to its own subscribers. The constructor's order matters: the queue must exist before
 * the pause state can read Status, and the monitor must exist before the dialog visibility can
 * check it. After any job event it pauses or resumes the printer: with limits enabled, only a
 * ready, confirmed job lets it print. When printing is disabled, incoming jobs are cancelled
 * instead of forwarded. Any failure during setup clears isAvailable, which turns later queue calls
 * into no-ops or defaults.
 */
using System;
using System.Linq;

using JsonRPC;

using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Printers;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Printers.PrintJobs;

using Vanara.PInvoke;

using Common_PrinterSettings = GarmeVan.Modules.Contracts.Printers.PrinterSettings;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;
using PrinterConfig = GarmeVan.Configuration.PrinterConfig;

namespace GarmeVan.Modules.Printers;

public class Printer : RPCLifeTimeAwareInstance, IPrinter
{
    /// <summary>
    /// One local print server is shared by every Printer instance; each queue is opened against it
    /// by name.
    /// </summary>
    private static readonly System.Printing.LocalPrintServer localPrintServer = new();

    private readonly SharedDispatcher sharedDispatcher;

    private readonly Printers printerManager;

    /// <summary>
    /// True only when printing is switched off and the configured behaviour is
    /// StopWhileNotInDemoMode; any other disabled behaviour leaves this false.
    /// </summary>
    private readonly bool printingDisabled;

    /// <summary>
    /// Null when monitoring could not start or has been stopped; Jobs then returns an empty array.
    /// </summary>
    private PrintQueueMonitorBase queueMonitor;

    /// <summary>
    /// Created and queried only inside sharedDispatcher.Invoke calls.
    /// </summary>
    private System.Printing.PrintQueue printQueue;

    private readonly ILogger log;

    private readonly IDialogs dialogService;

    private readonly bool showInPrinterDialog;

    private JobChangedEventHandler jobChangedHandler;

    private JobCreatedEventHandler jobCreatedHandler;

    private JobDeletedEventHandler jobDeletedHandler;

    private JobCompletedEventHandler jobCompletedHandler;

    private readonly string printerName;

    private readonly PrinterConfig printerConfiguration;

    /// <summary>
    /// Cleared when opening the queue or applying the pause state fails; once false, it is never
    /// set back to true in this class.
    /// </summary>
    private bool isAvailable = true;

    public bool ShowInGarmeVanPrinterDialog
    {
        get
        {
            return showInPrinterDialog;
        }
    }

    public Printer(Printers printers, SharedDispatcher dispatcher, ILogger logger,
        IDialogs dialogs, GarmeVanConfig config, PrinterConfig printerConfig,
        string name)
    {
        printerManager = printers;
        printerConfiguration = printerConfig;
        printerName = name;
        sharedDispatcher = dispatcher;
        log = logger;
        dialogService = dialogs;
        // Example: Enabled false with behaviour StopWhileNotInDemoMode gives true; Enabled true
        // gives false whatever the behaviour.
        printingDisabled = !printers.printingConfig.Enabled && printers.printingConfig.BehaviorWhenPrintingIsDisabled == DisabledPrintingBehavior.StopWhileNotInDemoMode;
        logger.Info("Printer= " + Name + " initialize ...", null, LogType.InternalDiagnosis);
        InitializePrintQueue();
        ApplyPauseState();
        StartQueueMonitor();
        if (!printingDisabled)
        {
            showInPrinterDialog = printerConfig.ShowInGarmeVanPrinterDialog;
        }
        else
        {
            // While printing is disabled, the printer is listed only if setup fully succeeded.
            // This is why this line must run after the three setup calls above.
            showInPrinterDialog = isAvailable && queueMonitor != null && printerConfig.ShowInGarmeVanPrinterDialog;
        }

        // Setting IsDefault to true makes this printer the system default printer, unless it
        // already is.
        if (config.ClientSettings.DefaultPrinter == Name || Config.IsDefault)
        {
            IsDefault = true;
        }
    }

    /// <summary>
    /// A printer with limits enabled starts paused, so that jobs wait for checkForResumingPrinter.
    /// Disabled printing also pauses it.
    /// </summary>
    private void ApplyPauseState()
    {
        try
        {
            if (Config.Limits.Enabled || printingDisabled)
            {
                Pause();
                return;
            }

            Resume();
        }
        catch
        {
            log.Warn("Error disabling printer " + Name + " after config changed. Monitoring of printer stopped. Restart GarmeVan to resume monitoring.", null, LogType.InternalDiagnosis);
            StopMonitoring();
            isAvailable = false;
        }
    }

    private void InitializePrintQueue()
    {
        try
        {
            // The PrintQueue is created on the shared dispatcher, and every later access to it
            // goes through the same dispatcher.
            sharedDispatcher.Invoke(delegate
            {
                printQueue = new System.Printing.PrintQueue(localPrintServer, Name, System.Printing.PrintSystemDesiredAccess.UsePrinter);
            });
        }
        catch
        {
            log.Warn("Error while initiating interaction with printer " + Name + ". Printer monitoring stopped. Restart Demomode to initiate printer monitoring.", null, LogType.InternalDiagnosis);
            isAvailable = false;
            StopMonitoring();
        }
    }

    private void StartQueueMonitor()
    {
        try
        {
            // Handlers are attached before StartMonitoring, so no event raised at start is missed.
            queueMonitor = new PrintQueueMonitor(printerManager, this);
            queueMonitor.JobDeleted += OnJobDeleted;
            queueMonitor.JobCreated += OnJobCreated;
            queueMonitor.JobCompleted += OnJobCompleted;
            queueMonitor.JobChanged += OnJobChanged;
            queueMonitor.StartMonitoring();
        }
        catch
        {
            log.Warn("Error while initiating print job monitoring for printer " + Name + ". Printer monitoring stopped. Restart Demomode to restart printer monitoring.", null, LogType.InternalDiagnosis);
            try
            {
                // Dispose errors are swallowed here, so a failed monitor is simply dropped and the
                // constructor can go on.
                queueMonitor?.Dispose();
            }
            catch
            {
            }

            queueMonitor = null;
        }
    }

    public void Pause()
    {
        if (!isAvailable)
        {
            return;
        }

        // Exact equality: a status such as Paused|Error does not match, so PausePrinter is called
        // again.
        if (Status == PrintQueueStatus.Paused)
        {
            return;
        }

        printerManager.servicePrinters.PausePrinter(Name);
    }

    public void Resume()
    {
        if (!isAvailable)
        {
            return;
        }

        // Bit test: any status that includes Paused, such as Paused|Error, leads to ResumePrinter.
        if ((Status & PrintQueueStatus.Paused) == 0)
        {
            return;
        }

        printerManager.servicePrinters.ResumePrinter(Name);
    }

    /// <summary>
    /// Each accessor swaps the handler field with a compare-and-exchange loop, so subscribing from
    /// several threads loses no handler. If another thread changed the field between the read and
    /// the exchange, the loop retries with the newer value.
    /// </summary>
    public event JobChangedEventHandler JobChanged
    {
        add
        {
            JobChangedEventHandler current = jobChangedHandler;
            JobChangedEventHandler expected;
            do
            {
                expected = current;
                JobChangedEventHandler updated = (JobChangedEventHandler)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobChangedHandler, updated, expected);
            }
            while (current != expected);
        }
        remove
        {
            JobChangedEventHandler current = jobChangedHandler;
            JobChangedEventHandler expected;
            do
            {
                expected = current;
                // Removing a handler that was never added leaves the delegate unchanged.
                JobChangedEventHandler updated = (JobChangedEventHandler)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobChangedHandler, updated, expected);
            }
            while (current != expected);
        }
    }

    public event JobCreatedEventHandler JobCreated
    {
        add
        {
            JobCreatedEventHandler current = jobCreatedHandler;
            JobCreatedEventHandler expected;
            do
            {
                expected = current;
                JobCreatedEventHandler updated = (JobCreatedEventHandler)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobCreatedHandler, updated, expected);
            }
            while (current != expected);
        }
        remove
        {
            JobCreatedEventHandler current = jobCreatedHandler;
            JobCreatedEventHandler expected;
            do
            {
                expected = current;
                JobCreatedEventHandler updated = (JobCreatedEventHandler)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobCreatedHandler, updated, expected);
            }
            while (current != expected);
        }
    }

    public event JobDeletedEventHandler JobDeleted
    {
        add
        {
            JobDeletedEventHandler current = jobDeletedHandler;
            JobDeletedEventHandler expected;
            do
            {
                expected = current;
                JobDeletedEventHandler updated = (JobDeletedEventHandler)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobDeletedHandler, updated, expected);
            }
            while (current != expected);
        }
        remove
        {
            JobDeletedEventHandler current = jobDeletedHandler;
            JobDeletedEventHandler expected;
            do
            {
                expected = current;
                JobDeletedEventHandler updated = (JobDeletedEventHandler)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobDeletedHandler, updated, expected);
            }
            while (current != expected);
        }
    }

    public event JobCompletedEventHandler JobCompleted
    {
        add
        {
            JobCompletedEventHandler current = jobCompletedHandler;
            JobCompletedEventHandler expected;
            do
            {
                expected = current;
                JobCompletedEventHandler updated = (JobCompletedEventHandler)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobCompletedHandler, updated, expected);
            }
            while (current != expected);
        }
        remove
        {
            JobCompletedEventHandler current = jobCompletedHandler;
            JobCompletedEventHandler expected;
            do
            {
                expected = current;
                JobCompletedEventHandler updated = (JobCompletedEventHandler)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref jobCompletedHandler, updated, expected);
            }
            while (current != expected);
        }
    }

    public IPrintJob[] Jobs
    {
        get
        {
            // Falls back to an empty array when the monitor is null, so callers never get null.
            return (queueMonitor?.Jobs) ?? Array.Empty<IPrintJob>();
        }
    }

    public string Name
    {
        get
        {
            return printerName;
        }
    }

    public PrintQueueStatus Status
    {
        get
        {
            if (!isAvailable)
            {
                // An unavailable printer reports the default (zero) status, so ErrorStatus is None
                // and ShowPrinterErrorStates returns false.
                return default;
            }

            return sharedDispatcher.Invoke(() =>
            {
                // Refresh is called first so that QueueStatus reflects the spooler's current state
                // and not a cached value.
                printQueue.Refresh();
                return (PrintQueueStatus)printQueue.QueueStatus;
            });
        }
    }

    public PrintQueueStatus ErrorStatus
    {
        get
        {
            PrintQueueStatus printQueueStatus = Status;
            // Keeps only the fault flags. Example: Paused|PaperJam|Printing becomes PaperJam; a
            // plain Paused status becomes None.
            printQueueStatus &= PrintQueueStatus.ServerUnknown | PrintQueueStatus.NoToner | PrintQueueStatus.PaperJam | PrintQueueStatus.Offline | PrintQueueStatus.PaperProblem | PrintQueueStatus.Error | PrintQueueStatus.UserIntervention | PrintQueueStatus.DoorOpen | PrintQueueStatus.OutOfMemory | PrintQueueStatus.NotAvailable;
            return (PrintQueueStatus)printQueueStatus;
        }
    }

    public string Comment
    {
        get
        {
            if (!isAvailable)
            {
                return string.Empty;
            }

            return sharedDispatcher.Invoke(() =>
            {
                printQueue.Refresh();
                return printQueue.Comment;
            });
        }
    }

    public Common_PrinterSettings DefaultSettings
    {
        get
        {
            using System.Drawing.Printing.PrintDocument printDocument = new();
            printDocument.PrinterSettings.PrinterName = Name;
            System.Drawing.Printing.PageSettings defaultPageSettings = printDocument.DefaultPageSettings;
            System.Drawing.Printing.PaperSize paperSize = printDocument.DefaultPageSettings.PaperSize;
            return new Common_PrinterSettings
            {
                PageSize = new PageSizeConfig
                {
                    Width = (int)paperSize.Width,
                    Height = (int)paperSize.Height,
                    Unit = UnitType.HundredthsOfInch
                },
                HardMargins = new PageMarginsConfig
                {
                    Left = defaultPageSettings.HardMarginX,
                    Right = defaultPageSettings.HardMarginX,
                    Top = defaultPageSettings.HardMarginY,
                    Bottom = defaultPageSettings.HardMarginY,
                    Unit = UnitType.HundredthsOfInch
                }
            };
        }
    }

    public PrinterConfig Config
    {
        get
        {
            PrinterConfig result = printerConfiguration;
            return result;
        }
    }

    public int ResolutionX
    {
        get
        {
            using System.Drawing.Printing.PrintDocument printDocument = new();
            printDocument.PrinterSettings.PrinterName = Name;
            return printDocument.DefaultPageSettings.PrinterResolution.X;
        }
    }

    public int ResolutionY
    {
        get
        {
            using System.Drawing.Printing.PrintDocument printDocument = new();
            printDocument.PrinterSettings.PrinterName = Name;
            return printDocument.DefaultPageSettings.PrinterResolution.Y;
        }
    }

    public void ClearPrintQueue()
    {
        if (!isAvailable)
        {
            return;
        }

        sharedDispatcher.Invoke(delegate
        {
            // Runs on the dispatcher. It cancels only jobs that are neither printing nor already
            // being deleted, so the job in progress finishes.
            foreach (IPrintJob job in Jobs.Where((IPrintJob j) => !j.IsPrinting && !j.IsDeleting && !j.IsDeleted))
            {
                job.Cancel();
            }
        });
    }

    public System.Threading.Tasks.Task PrintPdf(string filePath, PrintJobSettings settings,
        string password)
    {
        // The caller's settings object, if given, is filled in place and then passed to the job.
        settings = createDefaultPrintSettings(settings);
        PdfPrintJob pdfPrintJob =
            new(filePath, log, this, settings, printerManager.environment, printerManager.printingConfig, password);
        return pdfPrintJob.Print();
    }

    public System.Threading.Tasks.Task PrintPdfData(byte[] pdfData, PrintJobSettings settings,
        string password)
    {
        settings = createDefaultPrintSettings(settings);
        PdfPrintJob pdfPrintJob =
            new(pdfData, log, this, settings, printerManager.environment, printerManager.printingConfig, password);
        return pdfPrintJob.Print();
    }

    public System.Threading.Tasks.Task PrintImage(IImage image, PrintJobSettings settings)
    {
        settings = createDefaultPrintSettings(settings);
        ImagePrintJob imagePrintJob = new(image, log, this, settings);
        return imagePrintJob.Print();
    }

    public System.Threading.Tasks.Task PrintHtml(string html, PrintJobSettings settings)
    {
        return null;
    }

    public System.Threading.Tasks.Task PrintUrl(string url, PrintJobSettings settings)
    {
        return null;
    }

    public System.Threading.Tasks.Task Print(PrintJobSettings settings)
    {
        return null;
    }

    public bool IsDefault
    {
        get
        {
            // A freshly constructed PrinterSettings names the system default printer, so the
            // comparison tells whether this printer is the default.
            string printerName = new System.Drawing.Printing.PrinterSettings().PrinterName;
            return printerName == Name;
        }
        set
        {
            if (!value)
            {
                // Only making a printer the default is supported; assigning false always throws.
                throw new InvalidOperationException("Changing default printer to false is not supported.");
            }

            if (IsDefault)
            {
                return;
            }

            WinSpool.SetDefaultPrinter(Name);
        }
    }

    public bool ShowPrinterErrorStates()
    {
        // ErrorStatus queries the queue, so this reflects the printer's state at call time.
        PrintQueueStatus printQueueStatus = ErrorStatus;
        if (printQueueStatus == PrintQueueStatus.None)
        {
            return false;
        }

        dialogService.ShowPrinterErrorStates(this, printQueueStatus);
        log.Warn($"Printer error for {Name} status: {printQueueStatus}", null, LogType.InternalDiagnosis);
        return true;
    }

    public override void Dispose()
    {
        // Monitoring stops before the base disposal, so the printer may be resumed first,
        // depending on KeepPausedAfterGarmeVanExit.
        StopMonitoring();
        base.Dispose();
    }

    private void OnJobChanged(IPrinter printer, IPrintJob job)
    {
        // While printing is disabled, no job event reaches subscribers, and the pause state is
        // left as ApplyPauseState set it.
        if (disablePrinterIfDemomodeIsDisabled(job))
        {
            return;
        }

        checkForResumingPrinter();
        jobChangedHandler?.Invoke(printer, job);
    }

    private void OnJobCompleted(IPrinter printer, IPrintJob job)
    {
        if (disablePrinterIfDemomodeIsDisabled(job))
        {
            return;
        }

        checkForResumingPrinter();
        jobCompletedHandler?.Invoke(printer, job);
    }

    private void OnJobCreated(IPrinter printer, IPrintJob job)
    {
        if (disablePrinterIfDemomodeIsDisabled(job))
        {
            return;
        }

        checkForResumingPrinter();
        jobCreatedHandler?.Invoke(printer, job);
    }

    private void OnJobDeleted(IPrinter printer, IPrintJob job)
    {
        if (disablePrinterIfDemomodeIsDisabled(job))
        {
            return;
        }

        checkForResumingPrinter();
        jobDeletedHandler?.Invoke(printer, job);
    }

    private PrintJobSettings createDefaultPrintSettings(PrintJobSettings settings)
    {
        // Missing settings become a new default object. Margins not given in the settings fall
        // back to the global printing configuration's margins.
        PrintJobSettings printJobSettings = settings ?? new PrintJobSettings();
        printJobSettings.Margins = settings?.Margins ?? printerManager.printingConfig.Margins;
        return printJobSettings;
    }

    /// <summary>
    /// Returns true when the event must be swallowed. Jobs already being deleted are only
    /// swallowed; any other job is cancelled, a warning is logged and, if configured, a dialog is
    /// shown.
    /// </summary>
    private bool disablePrinterIfDemomodeIsDisabled(IPrintJob job)
    {
        if (!printingDisabled)
        {
            return false;
        }

        if (job.IsDeleting || job.IsDeleted)
        {
            return true;
        }

        job.Cancel();
        log.Warn("Canceling job because printing is disabled in current mode.", null, LogType.InternalDiagnosis);
        if (printerManager.printingConfig.ShowPrintingDisabledDialog)
        {
            dialogService.ShowPrintingDisabled();
        }

        return true;
    }

    private void checkForResumingPrinter()
    {
        bool canResume;
        if (Config.Limits.Enabled)
        {
            // Example: one job that is spooled, confirmed, not paused and not yet printing allows
            // Resume. If the only job is already printing or printed, the printer is paused
            // instead. Every job is cast to PrintJob to read IsConfirmed.
            canResume = Jobs.Any((IPrintJob job) => !job.IsDeleting && !job.IsDeleted && !job.IsPrinting && !job.IsPrinted && job.HasSpooled && !job.IsPaused && ((PrintJob)job).IsConfirmed);
        }
        else
        {
            // Without limits, every job event resumes the printer.
            canResume = true;
        }
        if (canResume)
        {
            Resume();
        }
        else
        {
            Pause();
        }
    }

    private void StopMonitoring()
    {
        // Unless configured to stay paused, the printer is resumed on shutdown so it is not left
        // paused. Errors from Resume are ignored so the monitor is still disposed.
        if (!Config.KeepPausedAfterGarmeVanExit)
        {
            try
            {
                Resume();
            }
            catch
            {
            }
        }

        queueMonitor?.Dispose();
        queueMonitor = null;
    }
}
