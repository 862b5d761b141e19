/*
 * Callback delivering a URL's website Classification together with the tab it belongs to.
 */
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;

namespace GarmeVan.Modules.Contracts.WebFilter;

public delegate void SiteClassificationEventHandler(string url, Classification classification, ITab tab);
