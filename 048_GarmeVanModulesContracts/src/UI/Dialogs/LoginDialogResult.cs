// ReSharper disable RedundantDefaultMemberInitializer

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public class LoginDialogResult
    {
        /// <summary>
        /// Defaults to Cancel, so a result left untouched reads as a cancelled login.
        /// </summary>
        public DialogCloseResult CloseResult = DialogCloseResult.Cancel;
        public string Password;
        public string UserName;
    }
}
