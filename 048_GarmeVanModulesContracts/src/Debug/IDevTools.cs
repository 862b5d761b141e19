/*
 * Registry of dev-tool capable units: RegisterDevToolCapability returns a unit,
 * UnregisterDevToolCapability takes one back, and events relay registration plus each unit's name
 * and description changes.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Debug
{
  [RPC(LifeTimeName = "garmeVan.debug.devTools")]
  public interface IDevTools
  {
    [RPC]
    IDevToolCapableUnit[] Units { get; }

    [RPC] event DevToolCapableUnitRegisteredEventHandler UnitRegistered;
    [RPC] event DevToolCapableUnitUnregisteredEventHandler UnitUnregistered;
    [RPC] event DevToolCapableUnitNameChanged UnitNameChanged;
    [RPC] event DevToolCapableUnitDescriptionChanged UnitDescriptionChanged;

    [RPC]
    IDevToolCapableUnit RegisterDevToolCapability(string name, string description = null);

    /// <summary>
    /// UnitUnregistered gives listeners only the unit's id, not the unit itself.
    /// </summary>
    [RPC]
    void UnregisterDevToolCapability(IDevToolCapableUnit unit);
  }
}
