/*
 * Defines the dialog contract exposed over JsonRPC in two layers. The non-generic base carries
 * identity, visibility, activation and hiding, the Should events, and tasks to wait on closing or
 * hiding. The generic layer adds a Show and Close typed by the dialog's result. Each member is
 * given its own cache type through the RPC attribute.
 */
using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public interface IDialog<TDialogResult> : IDialog
    {
        /// <summary>
        /// Calling Close with no argument passes default(TDialogResult). For a reference result
        /// type that is null, and for an enum result it is the zero-valued member.
        /// </summary>
        [RPC(null, CacheType.Never, true)]
        void Close(TDialogResult result = default);

        /// <summary>
        /// Show hands the typed result back to the caller through the returned task.
        /// </summary>
        [RPC]
        Task<TDialogResult> Show();
    }

    [RPC("garmeVan.ui.dialogs.dialog")]
    public interface IDialog : IResource
    {
        [RPC(CacheType = CacheType.Constant)]
        string Type { get; }

        [RPC(CacheType = CacheType.Constant)]
        string Name { get; }

        [RPC(CacheType = CacheType.Never)]
        bool IsVisible { get; }

        [RPC(CacheType = CacheType.Constant)]
        bool IsElectron { get; }

        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler ShouldShow;

        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler ShouldClose;

        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler ShouldActivate;

        [RPC(CacheType = CacheType.Never)]
        event DialogEventHandler ShouldHide;

        [RPC(CacheType = CacheType.Never)]
        void Activate();

        [RPC(CacheType = CacheType.Never)]
        Task WhenClosed();

        [RPC(CacheType = CacheType.Never)]
        Task WhenHidden();

        [RPC(CacheType = CacheType.Constant)]
        DialogOverrideConfig DialogOverrideConfig { get; }

        [RPC(CacheType = CacheType.Never)]
        void Hide();
    }
}
