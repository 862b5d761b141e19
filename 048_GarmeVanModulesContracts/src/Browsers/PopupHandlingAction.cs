/*
 * Choices for handling a popup, from blocking it to opening it in an external browser.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum PopupHandlingAction
  {
    Block,
    NavigateInActiveTab,
    NewTab,
    NewWindow,
    OpenInExternalBrowser,
  }
}
