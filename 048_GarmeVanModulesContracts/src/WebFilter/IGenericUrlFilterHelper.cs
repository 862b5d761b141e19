/*
 * URL matching helpers in two sets. The three over configuration UrlFilter values carry RPC
 * attributes, while the three matching overloads over IUrlFilter do not. Each set tests a URL
 * against one filter, gives an index into a filter array, or returns an IUrlFilter.
 */
using JsonRPC;

using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    [RPC("garmeVan.webFilter.genericUrlFilterHelper")]
    public interface IGenericUrlFilterHelper
    {
        [RPC(CacheType = CacheType.Never)]
        bool IsUrlFiltered(string url, UrlFilter filter);

        [RPC(CacheType = CacheType.Never)]
        int GetUrlFilterIndex(string url, UrlFilter[] filters);

        [RPC(CacheType = CacheType.Never)]
        IUrlFilter GetUrlFilter(string url, UrlFilter[] filters);

        bool IsUrlFiltered(string url, IUrlFilter filter);

        int GetUrlFilterIndex(string url, IUrlFilter[] filters);

        IUrlFilter GetUrlFilter(string url, IUrlFilter[] filters);
    }
}
