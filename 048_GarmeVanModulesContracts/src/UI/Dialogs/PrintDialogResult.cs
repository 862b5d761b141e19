/*
 * Represents the outcome of a print dialog. It offers factories for an aborted result and for a
 * default result that names a printer and allows printing.
 */
using System;

// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public class PrintDialogResult
    {
        public bool AllowPrint;
        public bool Landscape;
        /// <summary>
        /// A new result asks for one copy and starts with an empty, non-null range array.
        /// </summary>
        public int NumberOfCopies = 1;
        public PageRange[] PageRanges = Array.Empty<PageRange>();
        public string PrinterName;
        public PrintRangeType RangeType;

        public static PrintDialogResult Aborted()
        {
            return new PrintDialogResult
            {
                AllowPrint = false
            };
        }

        public static PrintDialogResult Default(string printerName)
        {
            return new PrintDialogResult
            {
                PrinterName = printerName,
                AllowPrint = true
            };
        }
    }
}
