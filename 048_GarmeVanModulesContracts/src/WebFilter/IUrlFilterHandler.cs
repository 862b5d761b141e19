/*
 * Generic contract for a URL filter list: callers add filters singly or in bulk, remove or clear
 * them, and look up the filter that applies to a URL.
 */
using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter;

public interface IUrlFilterHandler<TUrlFilter> where TUrlFilter : IUrlFilter
{
    [RPC]
    TUrlFilter[] Filters { get; }


    [RPC]
    void AddFilter(TUrlFilter filter);


    [RPC]
    void AddFilters(TUrlFilter[] filters);


    [RPC]
    void RemoveFilter(TUrlFilter filter);


    [RPC]
    void ClearFilters();


    [RPC]
    TUrlFilter GetFilterForUrl(string url);


    /// <summary>
    /// Unlike the string overload above, this Uri overload carries no RPC attribute.
    /// </summary>
    TUrlFilter GetFilterForUrl(System.Uri uri);
}
