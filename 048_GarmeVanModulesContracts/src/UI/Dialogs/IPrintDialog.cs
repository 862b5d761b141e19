/*
 * Print dialog contract: Show yields a PrintDialogResult and the settings are PrintDialogSettings.
 * PrintRangeType is listed for the JavaScript proxy.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.printDialog")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(PrintRangeType))]
    public interface IPrintDialog : IDialog<PrintDialogResult>
    {
        [RPC(CacheType = CacheType.Constant)]
        PrintDialogSettings Settings { get; }
    }
}
