using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Contracts.WebFilter;
using System;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Modules.Contracts.Resources;

namespace GarmeVan.Modules.Contracts.Browsers
{
    /// <summary>
    /// Represents a browser instance
    /// </summary>
    [RPC("garmeVan.browsers.browser")]
    public interface IBrowser : IResource
    {
        /// <summary>
        /// Returns the object name
        /// </summary>
        [RPC(CacheType.KeepForever)]
        string Name { get; }

        /// <summary>
        /// Returns whether this instance is an embeddable browser (for UWP support)
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool IsEmbedded { get; }

        /// <summary>
        /// Returns the current settings
        /// </summary>
        [RPC(CacheType.KeepForever)]
        BrowserSettings Settings { get; }

        /// <summary>
        /// Gets or sets the initial start page (nullable, null => default)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string StartPage { get; set; }

        /// <summary>
        /// Returns the associated application object
        /// </summary>
        [RPC(CacheType.KeepForever)]
        IApplication Application { get; }

        /// <summary>
        /// Returns the associated window object
        /// </summary>
        [RPC(CacheType.KeepWhileAlive)]
        IWindow Window { get; }

        /// <summary>
        /// Returns the associated URL block filters
        /// </summary>
        [RPC(CacheType.KeepForever)]
        IUrlBlockSet UrlBlockFilters { get; }

        /// <summary>
        /// Returns whether this browser is in private browsing mode
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool PrivateBrowsing { get; }

        /// <summary>
        /// Returns whether this instance has an UI
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool HasUI { get; }

        /// <summary>
        /// Returns whether this instance can download files
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool AllowDownloads { get; }

        /// <summary>
        /// Gets or sets whether this instance can print
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool AllowPrinting { get; set; }

        /// <summary>
        /// Returns whether this instance allows new windows / browsers
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool AllowNewWindows { get; }

        /// <summary>
        /// Returns whether this instance allows new tabs
        /// </summary>
        [RPC(CacheType.KeepForever)]
        bool AllowNewTabs { get; }

        /// <summary>
        /// Returns the current tab (may be null)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab CurrentTab { get; }

        /// <summary>
        /// Returns the active tab (may be null)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab ActiveTab { get; }

        /// <summary>
        /// Gets or sets whether this instance is in fullscreen mode
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsFullscreen { get; set; }

        /// <summary>
        /// Returns whether this browser or any tab is focused
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsFocused { get; }

        /// <summary>
        /// Sets whether this instance is in fullscreen mode and with the given settings
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void SetFullscreen(bool fullscreen, BrowserFullscreenSettings settings = null);

        /// <summary>
        /// Returns currently used fullscreen settings
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        BrowserFullscreenSettings FullscreenSettings { get; }

        /// <summary>
        /// Gets or sets whether this instance is visible
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool IsVisible { get; set; }

        /// <summary>
        /// Returns all open tabs
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab[] Tabs { get; }

        /// <summary>
        /// Gets or sets the position, width and height of this instance (used for floating browsers)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        Rectangle Bounds { get; set; }

        /// <summary>
        /// Returns the actual position, width and height of this instance (read-only, changes with Bounds) (used for floating browsers)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        Rectangle ActualBounds { get; }

        /// <summary>
        /// Returns whether the browser is ready to process commands as soon as possible
        /// </summary>
        /// <returns>returns false if creation of the browser window has not yet finished</returns>
        [RPC(CacheType.DefaultAllow)]
        bool IsReady { get; }

        /// <summary>
        /// Returns the date/time when this browser was last in use
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        DateTime LastUsed { get; }

        /// <summary>
        /// Returns the native window handle of this browser (only set once IsReady is true)
        /// </summary>
        /// <returns>0 if the browser window is currently not created yet, otherwise the native window handle</returns>
        [RPC(CacheType.DefaultAllow)]
        long WindowHandle { get; set; }

        /// <summary>
        /// Event raised when property AllowPrinting has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<bool> AllowPrintingChanged;

        /// <summary>
        /// Event raised when property ActiveTab has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<ITab> ActiveTabChanged;

        /// <summary>
        /// Event raised when property IsFullscreen has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<bool> IsFullscreenChanged;

        /// <summary>
        /// Event raised when property IsVisible has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// Activates the next tab in the tab list starting at the current tab (circular) - NOP when not available or when there are no tabs
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void ActivateNextTab();

        /// <summary>
        /// Activates the previous tab in the tab list starting at the current tab (circular) - NOP when not available or when there are no tabs
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void ActivatePreviousTab();

        /// <summary>
        /// Closes this browser instance
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        Task Close();

        /// <summary>
        /// Creates a new tab
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab CreateTab(BrowserTabCreateSettings settings);

        /// <summary>
        /// Creates a new tab using an URL - NOP if already closed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab CreateTabForUrl(string url);

        /// <summary>
        /// Event raised when property Bounds has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<Rectangle> BoundsChanged;

        /// <summary>
        /// Event raised when property ActualBounds has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<Rectangle> ActualBoundsChanged;

        /// <summary>
        /// Event raised when IsReadyChanged has changed
        /// </summary>
        /// <remarks>
        /// It is guratanteed that IsReady is true and WindowHandle contains a valid window when this event has been called
        /// </remarks>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<bool> IsReadyChanged;

        /// <summary>
        /// Event raised when node ShowSearchBar has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<bool> ShowSearchBarChanged;

        /// <summary>
        /// Gets or sets whether the search bar should be shown
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        bool ShowSearchBar { get; set; }

        /// <summary>
        /// Returns the first tab with the given ID
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab FindTabById(string tabId);

        /// <summary>
        /// Returns the first tab associated to the given native window handle
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        ITab FindTabByWindowHandle(long hwnd);

        ITab FindTabByName(string name);

        /// <summary>
        /// Raised after a tab has been added
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabAddedEventHandler TabAdded;

        /// <summary>
        /// Raised after a tab has been removed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabRemovedEventHandler TabRemoved;

        /// <summary>
        /// Raised after the window has been closed (window is already invisible by then)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserClosedEventHandler Closed;

        /// <summary>
        /// Raised when the window is closing (window is still visible when handling this event)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserClosedEventHandler Closing;

        /// <summary>
        /// Determines the popup handling action for new windows/tabs based on the AllowNewWindows and AllowNewTabs settings
        /// </summary>
        /// <param name="preferTab">When true, prefer new tabs instead of windows (unless AllowNewTabs is false)</param>
        [RPC(CacheType.DefaultAllow)]
        PopupHandlingAction GetPopupHandlingAction(bool preferTab);

        /// <summary>
        /// Marks the browser as used
        /// </summary>
        [RPC(CacheType.DefaultAllow, serverOnly: true)]
        void ReportUsage();

        /// <summary>
        /// Raised after property WindowHandle has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<long> WindowHandleChanged;

        /// <summary>
        /// Returns the page title from the first tab, if available
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        string Title { get; }

        /// <summary>
        /// Event raised when the current page title was updated
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserPropertyChangedEventHandler<string> TitleChanged;

        /// <summary>
        /// Blocks until this browser instance has finished loading (due to the underlying async nature of browser startup)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        void WaitUntilReady();

        /// <summary>
        /// Waits asynchronously until this browser instance has finished loading (due to the underlying async nature of browser startup)
        /// </summary>
        /// <remarks>The method returns at a thread from the underlying execution framework (worker thread)</remarks>
        [RPC(CacheType.DefaultAllow)]
        Task WhenReady();

        /// <summary>
        /// Event raised when content from another site/URL is loaded (aka after navigation has finished)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabNavigatedEventHandler Navigated;

        /// <summary>
        /// Event raised when content from another site/URL needs to be loaded (aka before navigation starts)
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabNavigatingEventHandler Navigating;

        /// <summary>
        /// Event raised when content from another site/URL failed to load
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabNavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// Event raised when the URL of the page has changed
        /// </summary>
        [RPC(CacheType.DefaultAllow)]
        event BrowserTabPropertyChangedEventHandler<string> UrlChanged;
    }
}
