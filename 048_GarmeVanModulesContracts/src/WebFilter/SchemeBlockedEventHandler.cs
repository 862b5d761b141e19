/*
 * Callback reporting a blocked URL, its scheme, the matched SchemeFilter and the tab.
 */
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Contracts.WebFilter;

public delegate void SchemeBlockedEventHandler(string url, string scheme, SchemeFilter filter, ITab tab);
