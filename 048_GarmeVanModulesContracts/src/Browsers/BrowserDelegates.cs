using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Contracts.Browsers
{
	/// <summary>
	/// tab-independant WebBrowser event handler
	/// </summary>
	public delegate void BrowserCreatedEventHandler(IBrowser browser, bool hasUI);
	/// <summary>
	/// tab-independant WebBrowser event handler
	/// </summary>
	public delegate void BrowserClosedEventHandler(IBrowser browser);
	/// <summary>
	/// tab-independant WebBrowser event handler
	/// </summary>
	public delegate void BrowserPropertyChangedEventHandler<T>(IBrowser browser, T newValue);

	/// <summary>
	/// whenever a new tab gets added to the Browser window
	/// </summary>
	public delegate void BrowserTabAddedEventHandler(IBrowser browser, ITab tab);

	/// <summary>
	/// whenever the browser changes between fullscreen and windowed mode
	/// </summary>
	public delegate void BrowserFullscreenModeChangedEventHandler();

	/// <summary>
	/// whenever a tab gets removed from the Browser window
	/// </summary>
	public delegate void BrowserTabRemovedEventHandler(IBrowser browser, ITab tab);
	/// <summary>
	/// whenever a tab gets closed for any reason
	/// </summary>
	public delegate void BrowserTabClosedEventHandler(ITab tab);

	/// <summary>
	/// whenever a new tab gets created
	/// </summary>
	public delegate void BrowserTabCreatedEventHandler(ITab tab);

	public delegate void BrowserTabLimitReachedEventHandler(int count, int limit);

	public enum BrowserTabEngine
	{
		Default = 0,
		Electron = 1,
		Edge = 2
	}
}
