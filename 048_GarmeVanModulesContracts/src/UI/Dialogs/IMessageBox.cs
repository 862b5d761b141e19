/*
 * Message box contract: a dialog closed with a DialogCloseResult that carries MessageBoxSettings.
 * It lists the button and icon enums for the JavaScript proxy.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.messageBox")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(MessageBoxButtons))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(MessageBoxIcon))]
    public interface IMessageBox : IDialog<DialogCloseResult>
    {
        [RPC(CacheType = CacheType.Constant)]
        MessageBoxSettings Settings { get; }
    }
}
