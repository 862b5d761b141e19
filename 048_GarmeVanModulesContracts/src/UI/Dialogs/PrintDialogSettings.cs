// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    /// <summary>
    /// Configures a print dialog. Current page, page range and selection choices are allowed by
    /// default, and the other flags start false.
    /// </summary>
    public class PrintDialogSettings
    {
        public bool AllowPrintCurrentPage = true;
        public bool AllowPrintPageRange = true;
        public bool AllowPrintSelection = true;
        public bool MaxPageRanges;
        public PageRange PageRangeBounds;
        public long ParentWindowHandle;
        public bool ReturnDefaultPrinter;
    }
}
