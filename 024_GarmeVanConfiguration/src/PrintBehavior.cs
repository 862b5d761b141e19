/*
 * Print behaviors in declaration order; PrintOnDefaultPrinter is 0 and ShowPrintingDialog is 4.
 */
namespace GarmeVan.Configuration
{
    public enum PrintBehavior
    {
        PrintOnDefaultPrinter,
        ShowGarmeVanPrintDialog,
        ShowWindowsPrintDialog,
        AutomaticallyUseDefaultPrinterAndPaper,
        ShowPrintingDialog
    }
}
