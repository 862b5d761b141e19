/*
 * Keeps message hubs in a dictionary keyed by name, guarded by one lock. Hubs are looked up or
 * created by name, for the current JSON-RPC client connection, or as the shared "Global" hub. A
 * hub takes itself out of the dictionary through RemoveHub when it is removed.
 */
namespace GarmeVan.Modules.MessageHubs
{
  using System.Collections.Generic;
  using System.Linq;

  using GarmeVan.Common;
  using GarmeVan.Modules.Contracts.MessageHubs;
  using GarmeVan.Modules.Contracts.Resources;

  public class MessageHubs : IMessageHubs
  {
    private readonly IResources resources;
    private readonly Dictionary<string, MessageHub> hubs = new Dictionary<string, MessageHub>();
    private readonly object syncDestroy = new object();

    public MessageHubs(IResources resources)
    {
      this.resources = resources;
    }

    public IMessageHub[] All
    {
      get
      {
        lock (this.syncDestroy)
        {
          return this.hubs.Values.ToArray();
        }
      }
    }

    public IMessageHub Create(string name)
    {
      lock (this.syncDestroy)
      {
        // Dictionary.Add throws ArgumentException for a name already in use, so Create fails for
        // duplicates instead of replacing a hub.
        this.hubs.Add(name, new MessageHub(this, name));
        return this.hubs[name];
      }
    }

    public IMessageHub Get(string name, bool generateWhenNeeded)
    {
      lock (this.syncDestroy)
      {
        // When the hub is missing and generation is off, hub is still null and null is returned.
        if (!this.hubs.TryGetValue(name, out var hub) && generateWhenNeeded)
          return this.Create(name); // Lock is recursive

        return hub;
      }
    }

    public IMessageHub GetForClientConnection(bool generateWhenNeeded)
    {
      lock (this.syncDestroy)
      {
        var clientId = JsonRPC.ClientConnection.Current.Id;
        // The hub name embeds the connection id, so a connection with id 7 gets the hub
        // "ClientConnection-7".
        var hub = this.Get("ClientConnection-" + clientId, false);
        if (hub != null || generateWhenNeeded == false) return hub;

        var resource = this.resources.CurrentClientConnectionResource;
        hub = this.Create("ClientConnection-" + clientId) as MessageHub; // Lock is recursive
        resource.AddResourceToRemove((IResource)hub);
        return hub;
      }
    }

    internal void RemoveHub(MessageHub hub)
    {
      lock (this.syncDestroy)
      {
        this.hubs.Remove(hub.Name);
      }
    }

    public IMessageHub Global
    {
      get
      {
        // Calling Get with generation on creates "Global" on first use if it does not exist yet.
        return GarmeVan.Common.LazyValue.Get(this, () => this.Get("Global", true), "Global");
      }
    }
  }
}
