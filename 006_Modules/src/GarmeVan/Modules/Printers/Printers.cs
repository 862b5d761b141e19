/*
 * Builds the application's set of printers from configuration plus the printers installed on the
 * system, routes print requests and relays printer job events to its own subscribers.
 * Initialization runs under a lock, and the printers are built on a shared printer dispatcher.
 * Configured printers are created first; every installed printer not named in the configuration
 * then gets the nameless fallback config. A print request that names a printer goes to that
 * printer; without a name, a standalone PDF or image job is printed. Print settings are chosen by
 * the configured print behavior, and Dispose releases the dialog handler, then the printers, then
 * the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using JsonRPC;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Printers;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Printers.External;
using PrinterSettings = System.Drawing.Printing.PrinterSettings;

namespace GarmeVan.Modules.Printers
{
    public partial class Printers : IPrinters, IDelayedInitializable<PrinterConfig[]>, IDisposable
    {
        #region Internal Fields

        /// <summary>
        /// Printer construction runs on this dispatcher, and each Printer also receives it, so it
        /// is disposed only after the printers.
        /// </summary>
        private readonly SharedDispatcher printerDispatcher;
        private readonly PrintDialogHandler printDialogHandler;
        /// <summary>
        /// Guards assignment and enumeration of All during initialization and disposal.
        /// </summary>
        private readonly object syncObject = new object();

        internal readonly IContainer container;
        internal readonly ILogger logger;
        internal readonly PrintingConfig printingConfig;
        internal readonly IGarmeVanServicePrinters servicePrinters;
        internal readonly Contracts.Environment.IEnvironment environment;

        #endregion

        #region Private Fields

        private readonly IDialogs dialogs;
        private readonly GarmeVanConfig garmeVanConfig;
        /// <summary>
        /// Applies to installed printers that have no configuration entry; it is replaced by any
        /// config entry with an empty name, and the last such entry wins.
        /// </summary>
        private PrinterConfig defaultPrinterConfig = new PrinterConfig();
        /// <summary>
        /// Backing field for the Behavior property only; RequestPrintJobSettingsAsync reads the
        /// behavior from garmeVanConfig.Printing instead.
        /// </summary>
        private PrintBehavior behavior;
        private bool isInitialized;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The service proxy comes from the message client registered in the container under
        /// "LocalMessageClient".
        /// </summary>
        public Printers(ILogger logger, IContainer container, IDialogs dialogs, Contracts.Environment.IEnvironment environment, GarmeVanConfig config)
        {
            this.container = container;
            this.logger = logger;
            this.environment = environment;
            printingConfig = config.Printing;
            garmeVanConfig = config;
            this.dialogs = dialogs;
            printDialogHandler = new PrintDialogHandler(dialogs, this, printingConfig, logger);
            var msgClient = container.Resolve<MessageClient>("LocalMessageClient");
            servicePrinters = msgClient.GetProxy<IGarmeVanServicePrinters>();

            printerDispatcher = KnownSharedDispatchers.Printers(nameof(Printers));
        }

        /// <summary>
        /// Printers are disposed under the same lock that initialization uses, and the dispatcher
        /// they were built with is disposed after them.
        /// </summary>
        public void Dispose()
        {
            printDialogHandler.Dispose();
            lock (syncObject)
            {
                if (All != null)
                {
                    foreach (var printer in All)
                    {
                        printer.Dispose();
                    }
                }
            }

            printerDispatcher.Dispose();
        }

        #endregion

        #region IPrinters Members

 
        /// <summary>
        /// Null when no printer is flagged as default, including before initialization while All is
        /// still empty.
        /// </summary>
        public IPrinter DefaultPrinter => All.FirstOrDefault(i => i.IsDefault);

 
        /// <summary>
        /// Starts as an empty array and is replaced by the built array during initialization.
        /// </summary>
        public IPrinter[] All { get; private set; } = Array.Empty<IPrinter>();

       
        /// <summary>
        /// Uses string ==, so the match is exact and case-sensitive; returns null when no printer
        /// has that name.
        /// </summary>
        public IPrinter GetPrinterByName(string printerName)
        {
            return All.FirstOrDefault(i => i.Name == printerName);
        }

   
        /// <summary>
        /// Each failure is logged and skipped, so one printer's failing queue does not stop the
        /// remaining queues from being cleared.
        /// </summary>
        public void ClearPrintQueues()
        {
            foreach (var printer in All)
            {
                try
                {
                    printer.ClearPrintQueue();
                }
                catch (Exception ex)
                {
                    logger.Error(
                        $"Failed to clear print queue of printer '{printer.Name}' on module initialization: {ex}",
                        type: LogType.Trace);
                }
            }
        }

   
        public PrintBehavior Behavior
        {
            get => behavior;
            set => behavior = value;
        }

  
        public event JobChangedEventHandler JobChanged;

  
        public event JobCreatedEventHandler JobCreated;

  
        public event JobDeletedEventHandler JobDeleted;

     
        public event JobCompletedEventHandler JobCompleted;

    
        /// <summary>
        /// If All already holds printers, this only marks the instance initialized. Otherwise the
        /// list is built synchronously on the printer dispatcher while the lock is held, so
        /// concurrent callers wait. If no printers were found, All stays empty and a later call
        /// builds the list again.
        /// </summary>
        public void InitializeSync(PrinterConfig[] printerConfigs)
        {
            lock (syncObject)
            {
                if (All != null && All.Length > 0)
                {
                    IsInitialized = true;
                    return;
                }

                printerDispatcher.Invoke(() => { All = InitializePrinters(printerConfigs); },
                    nameof(InitializePrinters), nameof(printerConfigs), nameof(Printers), 111);
                IsInitialized = true;
            }
        }

   
        /// <summary>
        /// The task completes when InitializeSync finishes on a thread-pool thread.
        /// </summary>
        public Task Initialize(PrinterConfig[] printerConfigs)
        {
            return Task.Run(() => InitializeSync(printerConfigs));
        }

        public bool IsInitialized
        {
            get => isInitialized;
            private set => isInitialized = value;
        }

   
        /// <summary>
        /// With a non-empty PrinterName, the named printer prints the file, and an unknown name
        /// throws ArgumentException before any task is returned. When the settings or the name are
        /// null or empty, a PdfPrintJob with no printer is printed.
        /// </summary>
        public Task PrintPdf(string filePath, PrintJobSettings printJobSettings, string password)
        {
            var printerName = printJobSettings?.PrinterName;
            if (!string.IsNullOrEmpty(printerName))
            {
                return (GetPrinterByName(printJobSettings.PrinterName)
                        ?? throw new ArgumentException($"Printer '{printerName}' is not available."))
                    .PrintPdf(filePath, printJobSettings, password);
            }

            return new PdfPrintJob(filePath, logger, null, printJobSettings, environment, printingConfig, password)
                .Print();
        }

        /// <summary>
        /// Same routing as PrintPdf, but for PDF content held in memory.
        /// </summary>
        public Task PrintPdfData(byte[] pdfData, PrintJobSettings printJobSettings, string password)
        {
            var printerName = printJobSettings?.PrinterName;
            if (!string.IsNullOrEmpty(printerName))
            {
                return (GetPrinterByName(printJobSettings.PrinterName)
                        ?? throw new ArgumentException($"Printer '{printerName}' is not available."))
                    .PrintPdfData(pdfData, printJobSettings, password);
            }

            return new PdfPrintJob(pdfData, logger, null, printJobSettings, environment, printingConfig, password)
                .Print();
        }

    
        /// <summary>
        /// Same routing as the PDF methods; the standalone ImagePrintJob gets only the logger and
        /// the settings.
        /// </summary>
        public Task PrintImage(IImage image, PrintJobSettings printJobSettings)
        {
            var printerName = printJobSettings?.PrinterName;
            if (!string.IsNullOrEmpty(printerName))
            {
                return (GetPrinterByName(printJobSettings.PrinterName)
                        ?? throw new ArgumentException($"Printer '{printerName}' is not available."))
                    .PrintImage(image, printJobSettings);
            }

            return new ImagePrintJob(image, logger, null, printJobSettings).Print();
        }

        public Task PrintHtml(string html, PrintJobSettings printJobSettings)
        {
            throw new NotImplementedException();
        }

        public Task PrintUrl(string url, PrintJobSettings printJobSettings)
        {
            throw new NotImplementedException();
        }

        public Task Print()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts the configured margins to the requested unit, millimeters when none is given.
        /// </summary>
        public PageMarginsConfig GetPageMargins(UnitType targetType = UnitType.Millimeter)
        {
            return printingConfig.Margins.Convert(targetType);
        }

   
        /// <summary>
        /// Throws when printing is disabled. Otherwise the configured behavior decides whether
        /// settings are produced directly, come from the application's dialog, or are left to
        /// native printing.
        /// </summary>
        public async Task<PrintJobSettings> RequestPrintJobSettingsAsync(PrintJobSettings defaultSettings,
            IResource lifeTimeBindingResource)
        {
            if (!garmeVanConfig.Printing.Enabled)
            {
                throw new Exception("Can not show print dialog with printing module deactivated.");
            }

            switch (garmeVanConfig.Printing.Behavior)
            {
                // Produces fixed settings: all pages, one copy, portrait, non-native printing,
                // aimed at the default printer. PrinterName is null when no printer is marked
                // default.
                case PrintBehavior.PrintOnDefaultPrinter:
                {
                    var defaultPrinter = DefaultPrinter;
                    var result = new PrintJobSettings
                    {
                        OwnerWindowHandle = defaultSettings?.OwnerWindowHandle ?? 0,
                        Name = defaultSettings?.Name,
                        AllowPrint = true,
                        UseNativePrinting = false,
                        PageRanges = new PageRange[] { },
                        RangeType = PrintRangeType.All,
                        NumberOfCopies = 1,
                        Landscape = false,
                        PrinterName = defaultPrinter?.Name,
                        Margins = garmeVanConfig.Printing.Margins
                    };
                    return result;
                }
                // The dialog result gives the printing choices; the owner handle and name still
                // come from the caller and the margins from the configuration.
                case PrintBehavior.ShowGarmeVanPrintDialog:
                {
                    var dialogResult =
                        await RequestPrintDialogAsync(defaultSettings?.OwnerWindowHandle ?? 0, lifeTimeBindingResource);
                    var result = PrintJobSettings.FromDialogResult(dialogResult);
                    result.OwnerWindowHandle = defaultSettings?.OwnerWindowHandle ?? 0;
                    result.Name = defaultSettings?.Name;
                    result.Margins = garmeVanConfig.Printing.Margins;
                    return result;
                }
                // Sets only the owner handle, name, print permission, the native-printing flag and
                // the margins; every other setting keeps its default.
                case PrintBehavior.ShowWindowsPrintDialog:
                {
                    return new PrintJobSettings
                    {
                        OwnerWindowHandle = defaultSettings?.OwnerWindowHandle ?? 0,
                        Name = defaultSettings?.Name,
                        AllowPrint = true,
                        UseNativePrinting = true,
                        Margins = garmeVanConfig.Printing.Margins,
                    };
                }
                // Any other behavior value throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Binding the dialog to the lifetime resource has it removed along with that resource; a
        /// null resource leaves it unbound.
        /// </summary>
        private Task<PrintDialogResult> RequestPrintDialogAsync(long ownerWindowHandle, IResource lifeTimeBindingResource)
        {
            var settings = new PrintDialogSettings { ParentWindowHandle = ownerWindowHandle };
            var printDialog = dialogs.CreatePrintDialog(settings);
            lifeTimeBindingResource?.AddResourceToRemove(printDialog);
            return printDialog.Show();
        }

        /// <summary>
        /// Configured printers must be built first, because building them can replace
        /// defaultPrinterConfig, and the query for the remaining installed printers also needs that
        /// finished list to skip names already present.
        /// </summary>
        private IPrinter[] InitializePrinters(PrinterConfig[] printerConfigs)
        {
            var list = InitializePrinterList(printerConfigs);
            var virtualPrinters = InitializeVirtualPrinters(list);
            return list.Concat(virtualPrinters).ToArray();
        }

        /// <summary>
        /// An entry with a null or empty name becomes the fallback config instead of a printer.
        /// Names that are not installed or fail to build are dropped, and duplicate names are not
        /// filtered here.
        /// </summary>
        private List<IPrinter> InitializePrinterList(PrinterConfig[] printerConfigs)
        {
            var list = new List<IPrinter>();
            foreach (var printerConfig in printerConfigs)
            {
                if (string.IsNullOrEmpty(printerConfig.Name))
                {
                    defaultPrinterConfig = printerConfig;
                    continue;
                }

                var printer = InitializePrinter(printerConfig, printerConfig.Name);
                if (printer != null)
                {
                    list.Add(printer);
                }
            }

            return list;
        }

        /// <summary>
        /// For example, with printers A and B installed and only A configured, B is built with
        /// defaultPrinterConfig. The query is lazy, so it runs when the caller enumerates it.
        /// </summary>
        private IEnumerable<IPrinter> InitializeVirtualPrinters(List<IPrinter> printers)
        {
            return PrinterSettings.InstalledPrinters.Cast<string>()
                .Where(name => printers.All(p => p.Name != name))
                .Select(name => InitializePrinter(defaultPrinterConfig, name)).Where(i => i != null);
        }

        /// <summary>
        /// Returns null, after a warning, when the name is not among the installed printers. A
        /// construction failure is logged and also yields null, so one faulty printer does not
        /// abort initialization.
        /// </summary>
        private IPrinter InitializePrinter(PrinterConfig printerConfig, string name)
        {
            IPrinter result;
            if (PrinterSettings.InstalledPrinters.Cast<string>().All(i => i != name))
            {
                logger.Warn("Printer '" + name + "' is not installed on this system.");
                return null;
            }

            try
            {
                IPrinter printer = new Printer(this, printerDispatcher, logger, dialogs, garmeVanConfig,
                    printerConfig,
                    name);
                // These subscriptions forward each printer's job events to this class's events.
                printer.JobChanged += Printer_JobChanged;
                printer.JobCreated += Printer_JobCreated;
                printer.JobDeleted += Printer_JobDeleted;
                printer.JobCompleted += Printer_JobCompleted;
                result = printer;
            }
            catch (Exception ex)
            {
                logger.Error($"Failed to initialize printer '{name}': {ex}", type: LogType.Trace);
                result = null;
            }

            return result;
        }

        private void Printer_JobDeleted(IPrinter printer, IPrintJob job)
        {
            // Copying the handler first means an unsubscribe that happens between the null check
            // and the call cannot cause a null invocation; the other three forwarders do the same.
            var eventHandler = JobDeleted;
            if (eventHandler == null) return;
            eventHandler(printer, job);
        }

        private void Printer_JobCreated(IPrinter printer, IPrintJob job)
        {
            var eventHandler = JobCreated;
            if (eventHandler == null) return;
            eventHandler(printer, job);
        }

        private void Printer_JobChanged(IPrinter printer, IPrintJob job)
        {
            var eventHandler = JobChanged;
            if (eventHandler == null) return;
            eventHandler(printer, job);
        }

        private void Printer_JobCompleted(IPrinter printer, IPrintJob job)
        {
            var eventHandler = JobCompleted;
            if (eventHandler == null) return;
            eventHandler(printer, job);
        }

        #endregion
    }
}
