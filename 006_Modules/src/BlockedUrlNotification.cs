/*
 * Wraps a blocked URL as a notification whose error page carries a resolved reason text. Firing
 * passes the URL, the given block reason, the tab and whether the load was a subframe to the URL
 * blocker.
 */
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.WebFilter;

internal sealed class BlockedUrlNotification : NotificationBase
{
	private readonly IUrlBlocker urlBlocker;
	private readonly string reason;

	public BlockedUrlNotification(IUrlBlocker _urlBlocker, string _reason, IBrowserHelper browserHelper, string _url, bool _isMainFrame, bool _windowRedirect, ITab tab) : 
		base(browserHelper, _url, _isMainFrame, _windowRedirect, tab, StringResolver.GetString(-1889614263))
	{
		urlBlocker = _urlBlocker;
		reason = _reason;
	}

	public override void FireNotification()
	{
		urlBlocker.FireUrlBlocked(blockedUrl, !isMainFrame, reason, tab);
	}
}
