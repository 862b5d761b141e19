/*
 * Serves print-dialog requests over the "garmeVan.printDialog" named pipe, which is started in the
 * constructor and stopped on Dispose. Show first checks whether printing is enabled and returns
 * Aborted if not, optionally showing a notice. When the caller asks for the default printer, or
 * configuration forces it, the default printer's name is returned without any UI, or Aborted if
 * there is none or it reports error states. Otherwise a print dialog is created and its task is
 * returned.
 */
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Printers;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using System;
using System.Threading.Tasks;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Printers.External
{
    [RPC("garmeVan.printDialog", CacheType.None)]
    public class PrintDialogHandler : IDisposable
    {
        private readonly IDialogs _dialogs;
        private readonly IPrinters _printers;
        private readonly ILogger _logger;
        private readonly PrintingConfig _printingConfig;
        private readonly MessageServer _messageServer;

        public PrintDialogHandler(IDialogs dialogs, IPrinters printers, PrintingConfig printingConfig, ILogger logger)
        {
            _dialogs = dialogs;
            _printers = printers;
            _printingConfig = printingConfig;
            _logger = logger;

            _messageServer = NetPipeServer.MessageServer("garmeVan.printDialog", null, WellKnownPipeSecurities.World, null);
            // This instance is registered before the server starts, so any request accepted after
            // Start can reach Show.
            _messageServer.Handler.RegisterInstance(this);
            _messageServer.Start();
        }

        public void Dispose()
        {
            _messageServer.Dispose();
        }

        [RPC(CacheType = CacheType.None)]
        public Task<PrintDialogResult> Show(PrintDialogSettings settings)
        {
            if (!_printingConfig.Enabled)
            {
                _logger.Warn("Printing disabled. Canceling print dialog.", type: LogType.Service);

                if (_printingConfig.ShowPrintingDisabledDialog)
                {
                    _dialogs.ShowPrintingDisabled();
                }

                return Task.FromResult(PrintDialogResult.Aborted());
            }

            // Either flag skips the dialog entirely; only the default printer is considered.
            if (settings.ReturnDefaultPrinter || _printingConfig.Behavior == PrintBehavior.AutomaticallyUseDefaultPrinterAndPaper)
            {
                var defaultPrinter = _printers.DefaultPrinter;

                if (defaultPrinter == null)
                {
                    return Task.FromResult(PrintDialogResult.Aborted());
                }


                // The error-state check runs only when configured; a true result from
                // ShowPrinterErrorStates aborts the print.
                if (_printingConfig.ShowPrinterErrorStatesDialog && defaultPrinter.ShowPrinterErrorStates())
                {
                    return Task.FromResult(PrintDialogResult.Aborted());
                }

                return Task.FromResult(PrintDialogResult.Default(defaultPrinter.Name));
            }

            // Reached only when printing is enabled and neither default-printer path applies; the
            // dialog's own task is returned to the RPC caller.
            var dialog = _dialogs.CreatePrintDialog(settings);
            return dialog.Show();
        }
    }
}
