/*
 * Holds the answer ReportNavigationFailedAsync returns: skip the history entry, or redirect.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public class NavigationFailureResult
  {
    public bool NoHistoryEntry;
    public string RedirectUrl;
  }
}
