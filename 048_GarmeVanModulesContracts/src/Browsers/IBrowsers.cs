using JsonRPC;

namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>
    /// Categorized access to browser instances (contains the Current property to support guard scripts)
    /// </summary>
    [RPC("garmeVan.browsers")]
    public interface IBrowsers
    {
        /// <summary>
        /// Returns the current (mostly last used) browser instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser Current { get; }

        /// <summary>
        /// Returns the first browser instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser Main { get; }

        /// <summary>
        /// Returns the last used browser instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser LastUsed { get; }

        /// <summary>
        /// Returns the focused browser instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser Focused { get; }

        /// <summary>
        /// Returns the focused UI based browser instance (or main browser if not available)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser FocusedUiBrowser { get; }

        /// <summary>
        /// Returns all instances with UI
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser[] UiBrowsers { get; }

        /// <summary>
        /// Returns all instances without UI
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser[] HeadlessBrowsers { get; }

        /// <summary>
        /// Returns all browser instances
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser[] All { get; }

        /// <summary>
        /// Returns the used tab limit (TabCountLimit)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        int UsedTabCount { get; }

        /// <summary>
        /// Gets or sets total limit of tabs (0 for unlimited)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        int TabCountLimit { get; set; }

        /// <summary>
        /// Creates a new browser instance with user interface - returns null if limit has been reached
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser CreateUiBrowser(UiBrowserSettings settings, BrowserTabPopupRequest popupRequest = null, IBrowser openerBrowser = null);

        /// <summary>
        /// Creates a new browser instance without user interface - returns null if limit has been reached
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser CreateHeadlessBrowser(HeadlessBrowserSettings settings);

        /// <summary>
        /// Opens an URL in the specified browser instance - or creates a new one if target is null
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab OpenUrl(string url, IBrowser target = null, UiBrowserSettings newBrowserSettings = null);

        /// <summary>
        /// Finds browser by name
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser[] FindByName(string name);

        /// <summary>
        /// Finds browser by internal id
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser FindById(string id);

        /// <summary>
        /// Finds browser by tab
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser FindByTabId(string id);

        /// <summary>
        /// Finds browser with the given native window handle
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        IBrowser FindByWindowHandle(long hwnd);

        /// <summary>
        /// Returns the first found tab with a specific name
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab FindTabByName(string name);

        /// <summary>
        /// Returns the first found tab with a specific native window handle
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab FindTabByWindowHandle(long hwnd);

        [RPC(CacheType.DefaultAllow)]
        UiBrowserSettings CreateFloatingUiBrowserSettings(IBrowser openerBrowser, PopupFeatures popupFeatures = null);

        /// <summary>
        /// Event raised after an browser instance is created
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserCreatedEventHandler Created;

        /// <summary>
        /// Event raised after an browser instance is closed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserClosedEventHandler Closed;

        /// <summary>
        /// Event raised after a tab is created
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabCreatedEventHandler TabCreated;

        /// <summary>
        /// Event raised after a tab is closed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabClosedEventHandler TabClosed;

        /// <summary>
        /// Notification event when CreateUiBrowser or CreateHeadlessBrowser has been called but TabCountLimit is lower than the total number of tabs
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabLimitReachedEventHandler BrowserTabLimitReached;

        /// <summary>
        /// Returns whether any browser is in fullscreen mode
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsAnyBrowserInFullscreen { get; }

        /// <summary>
        /// Event raised when any browser switched the fullscreen state
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserFullscreenModeChangedEventHandler FullscreenModeChanged;

        /// <summary>
        /// Returns whether any browser wants to hide the taskbar
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsAnyBrowserInFullscreenWantsToHideTaskbar { get; }
    }
}
