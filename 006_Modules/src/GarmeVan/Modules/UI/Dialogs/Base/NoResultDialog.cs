/*
 * Dialog with no meaningful result: Close completes the close task with null, and Show returns
 * that task as a plain Task; a Show on a visible dialog only activates it.
 */
#region

using System.Threading.Tasks;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI.Dialogs;

#endregion

namespace GarmeVan.Modules.UI.Dialogs.Base
{
    public abstract class NoResultDialog : DialogBase<object>, INoResultDialog
    {
        // ReSharper disable once MemberCanBeProtected.Global
        protected NoResultDialog(string dialogTypeName, GarmeVanConfig config) : base(dialogTypeName, config)
        {
        }

        public void Close()
        {
            this.CloseInternal();
        }

        public Task Show()
        {
            return this.ShowInternal();
        }
    }
}
