using System;
using JsonRPC;
using GarmeVan.Modules.Contracts.WebFilter;

namespace GarmeVan.Modules.Contracts.ObjectModelAccess
{
    /// <summary>The URL filters that decide which pages may use the object model.</summary>
    [RPC("garmeVan.objectModelAccess")]
    public interface IObjectModelAccess : IUrlFilterHandler<ObjectModelUrlFilter>, IDisposable
    {
        [RPC]
        bool MustGrantAccess(string url);
    }
}
