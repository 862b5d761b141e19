/*
 * Gives callers a typed result: Show returns the task that Close(result) completes, while Close
 * with no argument, or removing the resource, yields default(TDialogResult). Repeated Show calls
 * return the same task.
 */
#region

using System.Threading.Tasks;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI.Dialogs;

#endregion

namespace GarmeVan.Modules.UI.Dialogs.Base
{
    public abstract class ResultDialog<TDialogResult> : DialogBase<TDialogResult>, IDialog<TDialogResult>
    {
        // ReSharper disable once MemberCanBeProtected.Global
        protected ResultDialog(string dialogTypeName, GarmeVanConfig config) : base(dialogTypeName, config)
        {
        }

        public void Close(TDialogResult result = default)
        {
            this.CloseInternal(result);
        }

        public virtual Task<TDialogResult> Show()
        {
            return this.ShowInternal();
        }
    }
}
