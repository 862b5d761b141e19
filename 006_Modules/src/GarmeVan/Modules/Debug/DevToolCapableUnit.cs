/*
 * Represents one debug unit with a name, a description and a GUID-string Id fixed at construction,
 * and raises events when either text is set or Toggle is called.
 */
using System;
using JsonRPC;
using GarmeVan.Modules.Contracts.Debug;

namespace GarmeVan.Modules.Debug;

public class DevToolCapableUnit : RPCLifeTimeAwareInstance, IDevToolCapableUnit
{
    private string name;
    private string description;

    public DevToolCapableUnit(string name, string description)
    {
        this.name = name;
        this.description = description;
        // The constructor writes the fields directly, so no change events fire for the initial
        // name and description.
        Id = Guid.NewGuid().ToString();
    }

    public string Name
    {
        get { return name; }
        set
        {
            // The value is stored before the event fires, so handlers that read Name see the new
            // value; setting the same value again still raises the event.
            name = value;
            NameChanged?.Invoke(this, name);
        }
    }

    public string Description
    {
        get { return description; }
        set
        {
            description = value;
            DescriptionChanged?.Invoke(this, description);
        }
    }

    public string Id { get; }

    public event ToggleDevToolsEventHandler ToggleDevTools;
    public event DevToolCapableUnitNameChanged NameChanged;
    public event DevToolCapableUnitDescriptionChanged DescriptionChanged;

    public void Toggle()
    {
        ToggleDevTools?.Invoke(this);
    }

    public override string ToString()
    {
        return Name;
    }
}
