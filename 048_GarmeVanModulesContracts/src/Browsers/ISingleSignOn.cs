/*
 * Declares the RPC contract for single sign-on, which is also a URL filter handler; it offers an
 * enabled switch (with an async setter), cookies per URL, clearing of cached data, and
 * capabilities announced through a change event.
 */
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.WebFilter;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Browsers
{
    [RPC("garmeVan.browsers.sso")]
    public interface ISingleSignOn : IUrlFilterHandler<UrlFilter>
    {
        [RPC(CacheType.DefaultAllow)]
        bool Enabled { get; set; }

        [RPC(CacheType.DefaultAllow)]
        Task ChangeEnabledAsync(bool enabled);

        [RPC(CacheType.DefaultAllow)]
        SingleSignOnCookie[] GetCookiesForUrl(string url);

        [RPC(CacheType.DefaultAllow)]
        void CleanCachedData();

        [RPC(CacheType.DefaultAllow)]
        SingleSignOnCapabilities[] Capabilities { get; }

        [RPC(CacheType.DefaultAllow)]
        event SingleSignOnCapabilitiesChangedEventHandler CapabilitiesChanged;
    }
}
