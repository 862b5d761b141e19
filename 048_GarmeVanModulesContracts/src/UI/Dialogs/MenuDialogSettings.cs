using System;

using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    [Serializable]
    public class MenuDialogSettings : MenuActionConfig
    {
        /// <summary>Gets the bounding rectangle of the element that opened the menu, if it was opened using the right mouse button.</summary>
        public Rectangle OpenerBounds;
    }
}
