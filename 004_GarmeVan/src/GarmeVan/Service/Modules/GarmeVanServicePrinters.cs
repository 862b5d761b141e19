/*
 * Pauses and resumes printers and individual print jobs through System.Printing. Each call opens a
 * fresh connection to the local print server and the named queue with administer-printer access,
 * runs one action, and disposes both when the helper returns. Pausing or resuming a queue checks
 * its current state first, so repeating the call changes nothing. A job action runs only when the
 * queue returns a job for the given ID.
 */
using System;
using GarmeVan.Common.Contracts.Service;
using System.Printing;

namespace GarmeVan.Service.Modules;

public class GarmeVanServicePrinters : IGarmeVanServicePrinters
{
    public void PausePrinter( string printerName )
    {
        DoWithPrintQueue( printerName, printQueue =>
        {
            // The state check makes a repeated pause call do nothing.
            if( !printQueue.IsPaused )
                printQueue.Pause();
        } );
    }

    public void ResumePrinter( string printerName )
    {
        DoWithPrintQueue( printerName, printQueue =>
        {
            if( printQueue.IsPaused )
                printQueue.Resume();
        } );
    }

    public void PauseJob( string printerName, int jobId )
    {
        DoWithJob( printerName, jobId, printJob => printJob.Pause() );
    }

    public void ResumeJob( string printerName, int jobId )
    {
        DoWithJob( printerName, jobId, printJob => printJob.Resume() );
    }

    public void CancelJob( string printerName, int jobId )
    {
        DoWithJob( printerName, jobId, printJob => printJob.Cancel() );
    }

    public void RestartJob( string printerName, int jobId )
    {
        DoWithJob( printerName, jobId, printJob => printJob.Restart() );
    }

    private static void DoWithPrintQueue( string printerName, Action<PrintQueue> action )
    {
        // A parameterless PrintServer is the local print server, so printerName must name a queue
        // on this machine.
        using var printServer = new PrintServer();
        // Administer-printer access is requested because pausing and resuming change the queue's
        // state.
        using var printQueue = new PrintQueue( printServer, printerName, PrintSystemDesiredAccess.AdministratePrinter );
        action.Invoke( printQueue );
    }

    private static void DoWithJob( string printerName, int jobId, Action<PrintSystemJobInfo> action )
    {
        using var printServer = new PrintServer();
        using var printQueue = new PrintQueue( printServer, printerName, PrintSystemDesiredAccess.AdministratePrinter );

        var printJob = printQueue.GetJob( jobId );
        // When GetJob yields no job, the action is skipped and the caller is not told.
        if( null != printJob )
        {
            action.Invoke( printJob );
        }
    }
}
