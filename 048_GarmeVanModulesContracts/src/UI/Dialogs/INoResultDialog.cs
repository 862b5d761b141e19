/*
 * Dialogs that return no value: Close takes no argument, and the task from Show completes without
 * a result.
 */
using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [RPC("garmeVan.ui.dialogs.voidDialog")]
    public interface INoResultDialog : IDialog
    {
        [RPC(null, CacheType.Never, true)]
        void Close();

        [RPC]
        Task Show();
    }

    /// <summary>
    /// Adds a ForcePreload flag. CreateVirtualKeyboard is the factory that returns this type.
    /// </summary>
    [RPC("garmeVan.ui.dialogs.preloadable")]
    public interface IPreloadableDialog : INoResultDialog
    {
        [RPC(CacheType = CacheType.Never)]
        bool ForcePreload { get; }
    }
}
