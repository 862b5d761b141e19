using JsonRPC;


using System;


using GarmeVan.Modules.Contracts.UI.Dialogs;

namespace GarmeVan.Modules.Contracts.Printers
{
    // An object representing a job in the print queue.
    [RPC( "garmeVan.printJob" )]
    public interface IPrintJob
        : IRPCLifeTimeAwareInstance
        , IDisposable
    {
        [RPCProperty]
        int		    Id { get; }             // Get's the id of the job.
        [RPCProperty]
        bool		HasSpooled {get; }      // Typically causes a print job to be deleted if this value is true. This value is "true" if the print job has already been spooled, or if the spooler did not read the document until it has already begun printing the job.
        [RPCProperty]
        bool		IsBlocked {get; }       // Indicates whether a print queue is blocked.
        [RPCProperty]
        bool		IsDeleted {get; }       // Indicates whether a print queue has been deleted.
        [RPCProperty]
        bool		IsDeleting {get; }      // Indicates whether a print queue is being deleted.
        [RPCProperty]
        bool		IsInError {get; }       // Indicates whether the print queue has an error.
        [RPCProperty]
        bool		IsPaused {get; }        // Indicates whether a print queue is paused.
        [RPCProperty]
        bool		IsPrinted {get; }       // Indicates whether a print queue has printed.
        [RPCProperty]
        bool		IsPrinting {get; }      // Indicates whether a print queue is actually printing.
        [RPCProperty]
        bool		IsRestarted {get; }     // Indicates whether a print job has been restarted.
        [RPCProperty]
        bool		IsRetained {get; }      // Indicates whether a print queue is retained in the print spooler.
        [RPCProperty]
        bool		IsSpooling {get; }      // Indicates whether a print queue is spooling.
        [RPCProperty]
        bool		IsComplete {get; }      // Indicates that the job status is complete.
        [RPCProperty]
        string		Name {get; }            // Gets the job name.
        [RPCProperty]
        int		    NumberOfPages {get; }   // Specifies the number of pages within a print job.
        [RPCProperty]
        int		    NumberOfPagesPrinted {get; }    // Specifies the number of pages already printed.
        [RPCProperty]
        int		    NumberOfCopies {get; }  // Specifies the number of copies of the document to print.
        [RPCProperty]
        int		    TotalNumberOfPages {get; }  // Specifies the number of copies of the print document to print, multiplied by the number of pages of the document.
        [RPCProperty]
        int		    PositionInPrintQueue {get; }// Specifies the position of the job in the print queue.
        [RPCProperty(CacheType.ShortLifeTime)]
        IPrinter Printer { get; }      // Returns the printer of the job.

        [RPCProperty]
        PrintJobStatus Status { get; }

        [RPCEvent]
        event JobChangedEventHandler        Changed;        // Raised when the job changes.

        [RPCEvent]
        event JobDeletedEventHandler        Deleted;        // Raised when the job was deleted.

        [RPCEvent]
        event JobCompletedEventHandler      Completed;      // Raised when the job was completely printed.


        [RPCMethod]
        void    Cancel();

        [RPCMethod]
        void    Pause();

        [RPCMethod]
        void    Restart();

        [RPCMethod]
        void    Resume();

        [RPCMethod]
         void    ConfirmPrint();
    }
}
