/*
 * Scheme blocker, a URL filter handler over SchemeFilter. It decides whether a URL must be blocked
 * and has a switch for unknown schemes. It exposes the SchemeBlocked event alongside
 * FireSchemeBlocked, which takes the URL and the tab.
 */
using JsonRPC;

using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Contracts.WebFilter
{
    [RPC("garmeVan.webFilter.schemeBlocker")]
    public interface ISchemeBlocker : IUrlFilterHandler<SchemeFilter>
    {
        [RPC(CacheType = CacheType.Never)]
        bool BlockUnknownSchemes { get; set; }

        [RPC(CacheType = CacheType.Never)]
        bool MustBlockUrl(string url);

        [RPC(CacheType = CacheType.Never)]
        event SchemeBlockedEventHandler SchemeBlocked;

        [RPC(CacheType = CacheType.Never)]
        void FireSchemeBlocked(string url, ITab tab);
    }
}
