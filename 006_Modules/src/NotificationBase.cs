/*
 * Base for blocked-navigation notifications. The constructor records the blocked URL, the frame
 * kind and the tab, and builds an access-denied error-page URI for redirection; each subclass
 * decides what firing does.
 */
using System.Diagnostics;
using GarmeVan.Modules.Contracts.Browsers;

internal abstract class NotificationBase
{
	private readonly string redirectUrl;

	protected readonly bool isMainFrame;

	protected readonly string blockedUrl;

	protected readonly ITab tab;

	public string RedirectUrl => redirectUrl;

	public abstract void FireNotification();

	protected NotificationBase(IBrowserHelper browserHelper, string _url, bool _isMainFrame, bool _windowRedirect, ITab tab, string reason = null)
	{
		blockedUrl = _url;
		isMainFrame = _isMainFrame;
		this.tab = tab;
		// Main-frame loads get a main-frame error page and other loads a subframe page; the offset
		// is zero and the reason may be null.
		redirectUrl = browserHelper.GetErrorPageDataUri(new PageErrorData
		{
			ErrorCode = ChromiumErrorCode.AccessDenied,
			Url = _url,
			ResourceType = _isMainFrame ? ErrorPageUriType.MainFrame : ErrorPageUriType.SubFrame,
			OffsetToInstigatorPage = 0,
			BlockReason = reason
		}, _windowRedirect);
		Trace.WriteLine($"Constructed {GetType().Name} with params: url={_url}, redirectUrl={RedirectUrl}, _isRedirect={isMainFrame}, tabId={tab?.Id.ToString() ?? "NULL"}, blockReason={reason}");
	}
}
