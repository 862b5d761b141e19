using JsonRPC;
using GarmeVan.Modules.Contracts.Browsers;
using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.Modules.Contracts.Browsers
{
	/// <summary>
	/// whenever a tab has navigated to a new url
	/// </summary>
	public delegate void BrowserTabNavigatedEventHandler(ITab tab, string newUrl, int responseCode, bool isMainFrame, bool isInPlace);

	/// <summary>
	/// whenever a tab starts navigating to a new url
	/// </summary>
	public delegate void BrowserTabNavigatingEventHandler(ITab tab, string newUrl, bool isMainFrame, bool isInPlace);


	/// <summary>
	/// whenever a navigation of a tab fails
	/// </summary>
	public delegate void BrowserTabNavigationFailedEventHandler(ITab tab, string url, int errorCode, string errorName, bool isMainFrame);

	/// <summary>
	/// browser tab event handler
	/// </summary>
	public delegate void BrowserTabPropertyChangedEventHandler<T>(ITab browserTab, T newValue);
	/// <summary>
	/// browser tab event handler
	/// </summary>
	public delegate void BrowserTabRequestEventHandler<TPayload0, TPayload1>(ITab browserTab, TPayload0 payload0, TPayload1 payload1);
	/// <summary>
	/// browser tab event handler
	/// </summary>
	public delegate void BrowserTabRequestEventHandler<TPayload0>(ITab browserTab, TPayload0 payload0);
	/// <summary>
	/// browser tab event handler
	/// </summary>
	public delegate void BrowserTabRequestEventHandler(ITab browserTab);

	public class BrowserTabPopupRequest
	{
		public PopupDisposition Disposition;
		public PopupFeatures Features;
		public string Url;
		public string Name;
	}


    public enum ErrorPageUriType
    {
        Unknown = 0,
        MainFrame = 1,
        SubFrame = 2
    }
}
