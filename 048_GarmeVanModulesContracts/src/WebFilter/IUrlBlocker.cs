/*
 * Declares the RPC contract of a URL blocker. It inherits filter and filter-set handling for
 * UrlBlockFilter, and adds a switch for unknown URLs, a per-URL check and a blocked notification.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Contracts.WebFilter;

[RPC("garmeVan.webFilter.urlBlocker")]
public interface IUrlBlocker : IUrlFilterHandlerWithFilterSetSupport<UrlBlockFilter, IUrlBlockSet>, IGarmeVanModule
{
    [RPC]
    bool BlockUnknownUrls { get; set; }

    [RPC]
    bool MustBlockUrl(string url);

    [RPC]
    event UrlBlockedEventHandler UrlBlocked;

    /// <summary>
    /// FireUrlBlocked takes no filter argument, although handlers of UrlBlocked receive a
    /// UrlBlockFilter.
    /// </summary>
    [RPC]
    void FireUrlBlocked(string url, bool wasFrame, string frameName, ITab tab);
}
