using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter;

/// <summary>A set of URL filters that a handler holds beside its own filters.</summary>
public interface IUrlFilterSet<TUrlFilter> : IUrlFilterHandler<TUrlFilter>, IRPCInstance where TUrlFilter : IUrlFilter
{
}
