/*
 * HTML dialog contract: a dialog closed with a DialogCloseResult that exposes its
 * HtmlDialogSettings as a Constant-cached property.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.htmlDialog")]
    public interface IHtmlDialog : IDialog<DialogCloseResult>
    {
        [RPC(CacheType = CacheType.Constant)]
        HtmlDialogSettings Settings { get; }
    }
}
