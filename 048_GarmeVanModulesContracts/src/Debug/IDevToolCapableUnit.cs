/*
 * A named unit that can have its dev tools toggled. Its Id is constant, while Name and Description
 * are editable and announced by events.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Debug
{
  [RPC(LifeTimeName = "garmeVan.debug.devToolCapableUnit")]
  public interface IDevToolCapableUnit : IRPCLifeTimeAwareInstance
  {
    [RPC(CacheType = CacheType.Constant)]
    string Id { get; }

    [RPC]
    string Name { get; set; }

    [RPC]
    string Description { get; set; }

    [RPC] event ToggleDevToolsEventHandler ToggleDevTools;
    [RPC] event DevToolCapableUnitNameChanged NameChanged;
    [RPC] event DevToolCapableUnitDescriptionChanged DescriptionChanged;

    /// <summary>
    /// Toggle is the call side; the ToggleDevTools event hands the unit to its handlers.
    /// </summary>
    [RPC]
    void Toggle();
  }
}
