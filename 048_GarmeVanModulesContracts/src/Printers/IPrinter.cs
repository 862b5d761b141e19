using JsonRPC;


using System;
using System.Threading.Tasks;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.UI.Dialogs;

namespace GarmeVan.Modules.Contracts.Printers
{
    [RPC( "garmeVan.printer" ), RPCIncludeEnumInJavaScriptProxy( typeof( PrintRangeType ) )]
    public interface IPrinter
        : IRPCLifeTimeAwareInstance
        , IDisposable
    {
        // Additional informations
        [RPCProperty]
        string					    Comment { get; }    // Gets the description of the physical printer.

        [RPCProperty(CacheType.Fixed)]
        PrinterConfig               Config { get; }

        [RPCProperty]
        PrinterSettings			    DefaultSettings { get; }    // Gets the DefaultPrinterSettings for this printer

        [RPCProperty]
        IPrintJob[]				    Jobs { get; }       // Gets the PrintJobs of this printer.

        [RPCProperty(CacheType.Fixed)]
        string					    Name { get; }       // Gets the name of the printer.

        [RPCProperty]
        PrintQueueStatus		    Status {get; }      // Gets the status of the printer.
        [RPCProperty]
        PrintQueueStatus		    ErrorStatus {get; } // Gets a printer status, but only returns an error if there's an error.
        [RPCProperty(CacheType.Fixed)]
        bool					    ShowInGarmeVanPrinterDialog { get; }       // Get's a value indicating whether the printer is shown in the printer dialog

        [RPCProperty]
        int		ResolutionX { get; }    //  Gets the horizontal resolution
        [RPCProperty]
        int		ResolutionY { get; }    // Gets the vertical resolution
        [RPCProperty]
        bool                      IsDefault               // Gets or sets a value indicating whether this instance is the default printer of the operating system.
        {
            get;
            set;
        }

        [RPCEvent]
        event JobChangedEventHandler		JobChanged;     // A job on this printer has changed.


        [RPCEvent]
        event JobCreatedEventHandler		JobCreated;     // A job has been created on this printer.


        [RPCEvent]
        event JobDeletedEventHandler		JobDeleted;     // A job has been deleted on this printer.


        [RPCEvent]
        event JobCompletedEventHandler	JobCompleted;   // A job has successfully completed on this printer.

        [RPCMethod]
        Task PrintPdf( string filePath, PrintJobSettings settings = null, string password = null );

        [RPCMethod]
        Task PrintPdfData( byte[] pdfData, PrintJobSettings settings = null, string password = null );

        [RPCMethod]
        Task PrintImage( IImage image, PrintJobSettings settings = null );

        [RPCMethod]
        Task PrintHtml( string html, PrintJobSettings settings = null );

        [RPCMethod]
        Task PrintUrl( string url, PrintJobSettings settings = null );

        Task Print( PrintJobSettings settings = null );

        [RPCMethod]
        void ClearPrintQueue();        // Clears the print queue.


        [RPCMethod]
        void Pause();
        [RPCMethod]
        void Resume();         // Resets the paused-status of the printer.


        [RPCMethod]
        bool ShowPrinterErrorStates();
    }
}
