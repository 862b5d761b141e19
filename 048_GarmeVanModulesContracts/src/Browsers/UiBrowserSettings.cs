/*
 * Adds UI-level options on top of BrowserSettings.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Windows;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public class UiBrowserSettings : BrowserSettings
  {
    #region Public Fields

    /// <summary>
    /// Nullable, so unset differs from false. HideNonClientArea, by contrast, defaults to false.
    /// </summary>
    public bool? CheckTabCountLimitsOnCreation;
    public bool HideNonClientArea = false;

    #endregion Public Fields
  }
}
