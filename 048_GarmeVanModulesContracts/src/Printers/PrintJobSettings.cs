/*
 * Extends a print dialog result with margins, a job name, an owner window handle and a
 * native-printing flag.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI.Dialogs;

namespace GarmeVan.Modules.Contracts.Printers
{
    public class PrintJobSettings : PrintDialogResult
    {
        public PageMarginsConfig Margins = new PageMarginsConfig();
        public string Name;
        public long OwnerWindowHandle;
        public bool UseNativePrinting;

        public PrintJobSettings Clone()
        {
            // Shallow copy: the clone shares the same Margins object and PageRanges array with the
            // original.
            return (PrintJobSettings) MemberwiseClone();
        }

        /// <summary>
        /// Copies the dialog fields into a new job. Margins keep a fresh default object, and native
        /// printing is turned off.
        /// </summary>
        public static PrintJobSettings FromDialogResult(PrintDialogResult result)
        {
            return new PrintJobSettings
            {
                PageRanges = result.PageRanges,
                PrinterName = result.PrinterName,
                AllowPrint = result.AllowPrint,
                RangeType = result.RangeType,
                NumberOfCopies = result.NumberOfCopies,
                Landscape = result.Landscape,
                UseNativePrinting = false
            };
        }
    }
}
