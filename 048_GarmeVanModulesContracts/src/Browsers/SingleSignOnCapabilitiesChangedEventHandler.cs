/*
 * Callback that receives an array of SingleSignOnCapabilities values when they change.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public delegate void SingleSignOnCapabilitiesChangedEventHandler(SingleSignOnCapabilities[] capabilities);
}
