/*
 * Where a popup's content may go: a foreground or background tab, a new window, or a navigation.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum PopupDisposition
  {
    ForegroundTab,
    BackgroundTab,
    NewWindow,
    Navigate,
  }
}
