/*
 * No-result dialog exposing MenuDialogSettings, which extend MenuActionConfig with the opener's
 * bounds.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.menu")]
    public interface IMenuDialog : INoResultDialog
    {
        [RPC(CacheType = CacheType.Constant)]
        MenuDialogSettings Settings { get; }
    }
}
