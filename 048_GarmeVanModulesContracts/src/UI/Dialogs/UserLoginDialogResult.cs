/*
 * Defaults to Cancel with no user, so an untouched result reads as cancelled.
 */
using GarmeVan.Modules.Contracts.Users;

// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public class UserLoginDialogResult
    {
        public DialogCloseResult CloseResult = DialogCloseResult.Cancel;
        public IUser User;
    }
}
