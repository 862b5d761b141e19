using JsonRPC;


using System.Threading.Tasks;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.UI.Dialogs;


namespace GarmeVan.Modules.Contracts.Printers
{
    [RPC( "garmeVan.printers" ), RPCIncludeEnumInJavaScriptProxy( typeof( UnitType ) )]
    public interface IPrinters
        : IDelayedInitializable<PrinterConfig[]>
        {
        // PRINT SYSTEM ------------------------------------------------------------------
        [RPCMethod]
        void ClearPrintQueues();      // Clears the default system printer queue.
        [RPCProperty]
        IPrinter[] All { get; }           // Gets all printers.
        [RPCProperty]
        IPrinter   DefaultPrinter { get; }       // Gets the default system printer.


        [RPCMethod]
        IPrinter GetPrinterByName(string printerName);    // Gets printer by the name of the printer.



        [RPCProperty]
        PrintBehavior		Behavior { get; set; }      // Gets or sets the default printer behavior of this garmeVan.


        [RPCEvent]
        event JobChangedEventHandler		JobChanged;     // A job on one of the printers has changed.

        [RPCEvent]
        event JobCreatedEventHandler		JobCreated;     // A job has been created on one of the printers.


        [RPCEvent]
        event JobDeletedEventHandler		JobDeleted;     // A job has been deleted on one of the printers.


        [RPCEvent]
        event JobCompletedEventHandler	JobCompleted;   // A job has successfully printed on one of the printers.

        [RPCMethod]
        Task PrintPdf( string filePath, PrintJobSettings printJobSettings, string password = null );

        [RPCMethod]
        Task PrintPdfData( byte[] pdfData, PrintJobSettings printJobSettings, string password = null );

        [RPCMethod]
        Task PrintImage( IImage image, PrintJobSettings printJobSettings );

        [RPCMethod]
            Task PrintHtml( string html, PrintJobSettings printJobSettings );

        [RPCMethod]
        Task PrintUrl( string url, PrintJobSettings printJobSettings );

        [RPCMethod]
        Task Print();

        [RPCMethod]
        PageMarginsConfig GetPageMargins(UnitType targetType = default( UnitType ));

        [RPCMethod]
        Task<PrintJobSettings> RequestPrintJobSettingsAsync(PrintJobSettings defaultSettings = null, IResource lifeTimeBindingResource = null);
    }

    /// <param name="printer">
    /// The printer for this job
    /// </param>
    /// <param name="job">
    /// The job on this printer.
    /// </param>
    public delegate void   JobChangedEventHandler      ( IPrinter printer, IPrintJob job );

    /// <param name="printer">
    /// The printer for this job
    /// </param>
    /// <param name="job">
    /// The job on this printer.
    /// </param>
    public delegate void   JobCompletedEventHandler      ( IPrinter printer, IPrintJob job );

    /// <param name="printer">
    /// The printer for this job
    /// </param>
    /// <param name="job">
    /// The job on this printer.
    /// </param>
    public delegate void   JobCreatedEventHandler      ( IPrinter printer, IPrintJob job );

    /// <param name="printer">
    /// The printer for this job
    /// </param>
    /// <param name="job">
    /// The job on this printer.
    /// </param>
    public delegate void   JobDeletedEventHandler      ( IPrinter printer, IPrintJob job );
}
