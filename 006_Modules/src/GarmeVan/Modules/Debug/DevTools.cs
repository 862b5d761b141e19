/*
 * Keeps a registry of debug units: it creates units on request, stores them in a list guarded by
 * one lock, and relays each unit's name and description changes through its own events. The
 * constructor registers this instance with the message handler. UnitRegistered and
 * UnitUnregistered are raised while the lock is still held, so their handlers run inside it.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Debug;
using System.Collections.Generic;

namespace GarmeVan.Modules.Debug;

public class DevTools : IDevTools
{
    private readonly object _sync = new object();
    private readonly List<IDevToolCapableUnit> units = new List<IDevToolCapableUnit>();
    private readonly IMessageHandler messageHandler;

    public DevTools(IMessageHandler messageHandler)
    {
        this.messageHandler = messageHandler;

        messageHandler.RegisterInstance(this);
    }

    public IDevToolCapableUnit[] Units
    {
        get
        {
            lock (_sync)
            {
                // A copy is returned so callers can iterate it without holding the lock while
                // other threads add or remove units.
                return units.ToArray();
            }
        }
    }

    public event DevToolCapableUnitRegisteredEventHandler UnitRegistered;

    public event DevToolCapableUnitUnregisteredEventHandler UnitUnregistered;

    public event DevToolCapableUnitNameChanged UnitNameChanged;

    public event DevToolCapableUnitDescriptionChanged UnitDescriptionChanged;

    public IDevToolCapableUnit RegisterDevToolCapability(string name, string description)
    {
        lock (_sync)
        {
            var unit = new DevToolCapableUnit(name, description);
            unit.NameChanged += Unit_NameChanged;
            unit.DescriptionChanged += Unit_DescriptionChanged;
            units.Add(unit);

            UnitRegistered?.Invoke(unit);

            return unit;
        }
    }

    /// <summary>
    /// A null unit returns at once. Otherwise the unit is removed, announced by its Id and then
    /// disposed, all under the lock. A unit that is not in the list still gets the event and
    /// Dispose.
    /// </summary>
    public void UnregisterDevToolCapability(IDevToolCapableUnit? unit)
    {
        if (unit == null)
            return;

        lock (_sync)
        {
            units.Remove(unit);
            UnitUnregistered?.Invoke(unit.Id);
            unit.Dispose();
        }
    }
    private void Unit_NameChanged(IDevToolCapableUnit unit, string name)
    {
        UnitNameChanged?.Invoke(unit, name);
    }

    private void Unit_DescriptionChanged(IDevToolCapableUnit unit, string description)
    {
        UnitDescriptionChanged?.Invoke(unit, description);
    }
}
