/*
 * Direction passed to ITab.Search and carried by its SearchRequest event.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum SearchDirection
  {
    New,
    Next,
    Previous
  }
}
