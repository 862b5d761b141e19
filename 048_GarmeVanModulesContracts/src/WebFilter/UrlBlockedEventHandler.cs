/*
 * Handler type of IUrlBlocker.UrlBlocked, carrying the URL, frame details, the matched filter and
 * the tab.
 */
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Contracts.WebFilter;

public delegate void UrlBlockedEventHandler(string url, bool wasFrame, UrlBlockFilter filter, string frameName,
    ITab tab);
