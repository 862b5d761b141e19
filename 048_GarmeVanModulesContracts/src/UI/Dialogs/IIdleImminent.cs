/*
 * No-result dialog that adds a RemainingSeconds count, marked CacheType.Constant.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.idleImminent")]
    public interface IIdleImminent : INoResultDialog
    {
        [RPC(CacheType = CacheType.Constant)]
        int RemainingSeconds { get; }
    }
}
