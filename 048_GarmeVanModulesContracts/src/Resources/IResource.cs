/*
 * A removable resource exposed over RPC with a fixed Id. It keeps a list of child resources to
 * remove, which changes through the Add and Remove methods. Removal is asynchronous, and the
 * Removing and Removed events mark it. It can also be bound to an ISession.
 */
using JsonRPC;
using System;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Sessions;

namespace GarmeVan.Modules.Contracts.Resources
{
    [RPC("garmeVan.resources.resource")]
    public interface IResource
        : IRPCLifeTimeAwareInstance
        , IDisposable
    {
        [RPCProperty(CacheType.Fixed)]
        string Id { get; }

        [RPCProperty]
        IResource[] ResourcesToRemove { get; }
        [RPCMethod]
        void AddResourceToRemove(IResource child);

        [RPCMethod]
        void RemoveResourceToRemove(IResource child);

        [RPCMethod]
        Task Remove();

        [RPCEvent]
        event ResourceRemovedEventHandler Removed;

        [RPCEvent]
        event ResourceRemovedEventHandler Removing;

        [RPCMethod]
        void BindToSession(ISession session);
    }
}
