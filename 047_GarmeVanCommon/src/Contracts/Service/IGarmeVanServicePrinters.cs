/*
 * Printer-queue control over RPC: a whole printer is paused or resumed by name, and one job
 * identified by printer name and job id can be paused, resumed, cancelled or restarted. Every
 * method returns void, so callers get no success result.
 */
using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.printers")]
    public interface IGarmeVanServicePrinters
    {
        [RPC]
        void PausePrinter(string printerName);

        [RPC]
        void ResumePrinter(string printerName);

        [RPC]
        void PauseJob(string printerName, int jobId);

        [RPC]
        void ResumeJob(string printerName, int jobId);

        [RPC]
        void CancelJob(string printerName, int jobId);

        [RPC]
        void RestartJob(string printerName, int jobId);


    }
}
