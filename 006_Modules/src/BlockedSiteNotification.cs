/*
 * Announces a blocked site: a notification that, when fired, writes a trace line and hands the
 * blocked address, its classification and the tab to the site classificator. The address and tab
 * come from the base notification, and the fixed text passed to the base is a resolved string.
 */
using System.Diagnostics;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.WebFilter.WebsiteClassification;

internal sealed class BlockedSiteNotification : NotificationBase
{
    private readonly ISiteClassificator siteClassificator;

    private readonly Classification classification;

    public BlockedSiteNotification(ISiteClassificator classificator, Classification classification, IBrowserHelper browserHelper, string url, bool isMainFrame,
        bool forEdge, ITab tab)
        : base(browserHelper, url, isMainFrame, forEdge, tab, StringResolver.GetString(-1889615380))
    {
        siteClassificator = classificator;
        this.classification = classification;
    }

    public override void FireNotification()
    {
        Trace.WriteLine(string.Format(StringResolver.GetString(-1889614300), blockedUrl, classification));
        // The classificator receives the same URL and classification that were just traced, plus
        // the tab the block happened in.
        siteClassificator.FireSiteBlocked(blockedUrl, classification, tab);
    }
}
