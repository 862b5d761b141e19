/*
 * Per-user permissions exposed over JsonRPC: allowed application names and allowed URL filters,
 * plus a switch for unfiltered URLs. The two lists are read-only arrays, changed through the Add
 * and Remove methods. AllowUnfilteredUrls has a setter of its own.
 */
using JsonRPC;

using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.Users
{
    [RPC("garmeVan.user.rights")]
    public interface IUserRights : IRPCInstance
    {
        [RPC(CacheType = CacheType.Never)]
        string[] AllowedApplications { get; }

        [RPC(CacheType = CacheType.Never)]
        UrlFilter[] AllowedUrlFilters { get; }

        [RPC(CacheType = CacheType.Never)]
        bool AllowUnfilteredUrls { get; set; }

        [RPC(CacheType = CacheType.Never)]
        void AddAllowedApplication(string applicationName);

        [RPC(CacheType = CacheType.Never)]
        void RemoveAllowedApplication(string applicationName);

        [RPC(CacheType = CacheType.Never)]
        void AddAllowedUrlFilter(UrlFilter filter);

        [RPC(CacheType = CacheType.Never)]
        void RemoveAllowedUrlFilter(UrlFilter filter);
    }
}
