/*
 * Tells ITab.StopSearch what to do with the current match selection.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum StopSearchAction
  {
    ClearSelection,
    KeepSelection,
    ActivateSelection,
  }
}
