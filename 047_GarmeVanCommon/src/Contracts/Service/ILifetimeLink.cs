using JsonRPC;

namespace GarmeVan.Common.Contracts.Service
{
    /// <summary>Returned by IGarmeVanServiceProcesses.LinkProcessLifeTime (004 ProcessLifetimeLink): disposing it ends the link.</summary>
    [RPC("garmeVan.service.processes.lifetimeLink")]
    public interface ILifetimeLink : IRPCLifeTimeAwareInstance
    {
    }
}
