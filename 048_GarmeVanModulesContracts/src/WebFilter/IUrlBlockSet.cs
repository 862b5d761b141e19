using JsonRPC;

namespace GarmeVan.Modules.Contracts.WebFilter;

[RPC("garmeVan.webFilter.urlBlockSet")]
public interface IUrlBlockSet : IUrlFilterSet<UrlBlockFilter>
{
}
