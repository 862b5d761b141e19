/*
 * Extends the tab creation settings with the window features a popup requested.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public class PopupBrowserTabCreateSettings : BrowserTabCreateSettings
  {
    #region Public Fields

    public PopupFeatures PopupFeatures;

    #endregion Public Fields
  }
}
