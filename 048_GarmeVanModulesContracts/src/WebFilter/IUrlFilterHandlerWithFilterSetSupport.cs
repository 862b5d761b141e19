/*
 * Extends the filter handler with filter sets. The handler itself creates, lists and removes the
 * sets, and the constraints tie each set's filters to the handler's own TUrlFilter.
 */
using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter;

public interface IUrlFilterHandlerWithFilterSetSupport<TUrlFilter, TUrlFilterSet> : IUrlFilterHandler<TUrlFilter>
    where TUrlFilter : IUrlFilter
    where TUrlFilterSet : IUrlFilterSet<TUrlFilter>
{
    [RPC]
    TUrlFilterSet[] FilterSets { get; }

    [RPC]
    TUrlFilterSet CreateFilterSet();

    [RPC]
    void RemoveFilterSet(TUrlFilterSet filterSet);
}
