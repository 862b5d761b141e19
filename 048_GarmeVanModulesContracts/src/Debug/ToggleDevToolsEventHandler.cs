/*
 * Delegates for dev-tools and debug-window events.
 */
namespace GarmeVan.Modules.Contracts.Debug
{
  public delegate void ToggleDevToolsEventHandler(IDevToolCapableUnit unit);
  public delegate void DevToolCapableUnitRegisteredEventHandler(IDevToolCapableUnit unit);
  /// <summary>
  /// Takes only an id, unlike the registration delegate, so listeners must match it against Id
  /// values they kept.
  /// </summary>
  public delegate void DevToolCapableUnitUnregisteredEventHandler(string id);
  public delegate void DevToolCapableUnitNameChanged(IDevToolCapableUnit unit, string name);
  public delegate void DevToolCapableUnitDescriptionChanged(IDevToolCapableUnit unit, string description);

  /// <summary>
  /// Both visibility delegates carry just the new state.
  /// </summary>
  public delegate void DebugWindowVisibilityChangedEventHandler(bool isVisible);
  public delegate void DebugDevToolsWindowVisibilityChangedEventHandler(bool isVisible);
}
