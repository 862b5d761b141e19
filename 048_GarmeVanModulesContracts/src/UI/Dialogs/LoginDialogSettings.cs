using System;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [Serializable]
    public class LoginDialogSettings
    {
        /// <summary>
        /// Gets and sets the window handle of the parent window.
        /// </summary>
        public long ParentWindowHandle;
    }
}
