/*
 * User login dialog. It takes the same LoginDialogSettings as ILoginDialog but yields a
 * UserLoginDialogResult, and it lists AuthenticationMode as well as DialogCloseResult for the
 * JavaScript proxy.
 */
using JsonRPC;

using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.userLogin")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(DialogCloseResult))]
    [RPCIncludeEnumInJavaScriptProxy(typeof(AuthenticationMode))]
    public interface IUserLoginDialog : IDialog<UserLoginDialogResult>
    {
        [RPC(CacheType = CacheType.Constant)]
        LoginDialogSettings Settings { get; }
    }
}
