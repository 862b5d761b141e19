/*
 * Login dialog contract whose Show yields a LoginDialogResult. Its settings carry the parent
 * window handle.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.login")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(DialogCloseResult))]
    public interface ILoginDialog : IDialog<LoginDialogResult>
    {
        [RPC(CacheType = CacheType.Constant)]
        LoginDialogSettings Settings { get; }
    }
}
