using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Resources;
using Newtonsoft.Json.Linq;

/// <summary>
/// A browser tab as the runtime serves it: its state and the events that tell of it, the requests its engine
/// (WebViewTab's BrowserForm) carries out, and what the engine reports back. It joins its KioskBrowser on creation.
/// </summary>
internal abstract class BrowserTab : Resource, ITab
{
    private static readonly IdIntValue NextTabId = new IdIntValue(0);
    private static readonly IdIntValue NextRequestId = new IdIntValue(0);

    private readonly object syncRoot = new object();
    private readonly IBrowsers browsers;
    private readonly IWindows windows;
    private readonly BrowserTabCreateSettings settings;
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JToken>> pendingScripts = new ConcurrentDictionary<int, TaskCompletionSource<JToken>>();
    private TaskCompletionSource<SearchResult> pendingSearch;
    private KioskBrowser browser;
    private bool canGoBack, canGoForward, isActive, isLoading, isMuted, isFloating, isClosed;
    private string favIcon, title, url;
    private float zoomFactor = 1f;
    private Rectangle bounds;
    private long windowHandle;
    private BrowserTabPropertyChangedEventHandler<bool> floatingChanged;

    protected BrowserTab(BrowserTabCreateSettings settings, KioskBrowser browser, IBrowsers browsers, IWindows windows, IDevTools devTools)
        : base($"tab[{NextTabId.Next}]")
    {
        this.settings = settings;
        this.browser = browser;
        this.browsers = browsers;
        this.windows = windows;
        this.url = settings.InitialUrl;
        this.bounds = browser.Bounds;
        DevToolsUnit = devTools.RegisterDevToolCapability(Id, settings.InitialUrl);
        browser.AttachTab(this);
    }

    public string Name => settings.Name;

    public IDevToolCapableUnit DevToolsUnit { get; set; }

    internal IBrowserHelper BrowserHelper => ((GarmeVan.Modules.Browsers.Browsers)browsers).BrowserHelperService;

    public bool CanGoBack { get => canGoBack; set => Set(ref canGoBack, value, CanGoBackChanged); }

    public bool CanGoForward { get => canGoForward; set => Set(ref canGoForward, value, CanGoForwardChanged); }

    public string FavIcon { get => favIcon; set => Set(ref favIcon, value, FavIconChanged); }

    public bool IsActive
    {
        get => isActive;
        set
        {
            if (!Set(ref isActive, value, IsActiveChanged))
            {
                return;
            }

            IsVisibleChanged?.Invoke(this, value);
        }
    }

    public bool IsLoading { get => isLoading; set => Set(ref isLoading, value, IsLoadingChanged); }

    public bool IsMuted { get => isMuted; set => Set(ref isMuted, value, IsMutedChanged); }

    public string Title { get => title; set => Set(ref title, value, TitleChanged); }

    public string Url { get => url; set => Set(ref url, value, UrlChanged); }

    public float ZoomFactor { get => zoomFactor; set => Set(ref zoomFactor, value, ZoomFactorChanged); }

    public Rectangle Bounds { get => bounds; set => Set(ref bounds, value, BoundsChanged); }

    public long WindowHandle { get => windowHandle; set => Set(ref windowHandle, value, WindowHandleChanged); }

    public IWindow Window => windowHandle == 0 ? null : windows.FindByHandle(windowHandle);

    /// <summary>A tab is shown while it is its browser's active tab.</summary>
    public bool IsVisible => isActive;

    public bool Sandbox => settings.Sandbox ?? false;

    public bool IsFocused => Window?.IsActivated ?? false;

    public BrowserTabEngine Engine => settings.Engine;

    public IBrowser Browser => browser;

    public PopupFeatures PopupFeatures => (settings as PopupBrowserTabCreateSettings)?.PopupFeatures;

    public bool IsStartPage => string.Equals(Url, browser.StartPage, StringComparison.OrdinalIgnoreCase);

    public event BrowserTabRequestEventHandler GoBackRequest;
    public event BrowserTabRequestEventHandler GoForwardRequest;
    public event BrowserTabRequestEventHandler<string> NavigateRequest;
    public event BrowserTabRequestEventHandler<int, string> ExecuteScriptRequest;
    public event BrowserTabRequestEventHandler PrintRequest;
    public event BrowserTabRequestEventHandler ReloadRequest;
    public event BrowserTabRequestEventHandler StopRequest;
    public event BrowserTabRequestEventHandler<string, SearchDirection> SearchRequest;
    public event BrowserTabRequestEventHandler<StopSearchAction> StopSearchRequest;
    public event BrowserTabClosedEventHandler Closed;
    public event BrowserTabClosedEventHandler Closing;
    public event BrowserTabNavigatedEventHandler Navigated;
    public event BrowserTabNavigatingEventHandler Navigating;
    public event BrowserTabNavigationFailedEventHandler NavigationFailed;
    public event BrowserTabPropertyChangedEventHandler<bool> CanGoBackChanged;
    public event BrowserTabPropertyChangedEventHandler<bool> CanGoForwardChanged;
    public event BrowserTabPropertyChangedEventHandler<string> FavIconChanged;
    public event BrowserTabPropertyChangedEventHandler<bool> IsActiveChanged;
    public event BrowserTabPropertyChangedEventHandler<bool> IsLoadingChanged;
    public event BrowserTabPropertyChangedEventHandler<bool> IsMutedChanged;
    public event BrowserTabPropertyChangedEventHandler<string> TitleChanged;
    public event BrowserTabPropertyChangedEventHandler<string> UrlChanged;
    public event BrowserTabPropertyChangedEventHandler<float> ZoomFactorChanged;
    public event BrowserTabPropertyChangedEventHandler<Rectangle> BoundsChanged;
    public event BrowserTabPropertyChangedEventHandler<IBrowser> BrowserChanged;
    public event BrowserTabPropertyChangedEventHandler<long> WindowHandleChanged;
    public event BrowserTabPropertyChangedEventHandler<bool> IsVisibleChanged;

    internal void AddFloatingChangedHandler(BrowserTabPropertyChangedEventHandler<bool> handler) => floatingChanged += handler;

    internal void RemoveFloatingChangedHandler(BrowserTabPropertyChangedEventHandler<bool> handler) => floatingChanged -= handler;

    /// <summary>Whether the tab's window stands on its own rather than inside its browser's window.</summary>
    internal bool IsFloating { get => isFloating; set => Set(ref isFloating, value, floatingChanged); }

    public Task Close()
    {
        lock (syncRoot)
        {
            if (isClosed)
            {
                return Task.CompletedTask;
            }

            isClosed = true;
        }

        Closing?.Invoke(this);
        browser.DetachTab(this);
        Closed?.Invoke(this);
        return Remove();
    }

    public Task<JToken> ExecuteScript(string javaScriptCode)
    {
        int requestId = NextRequestId.Next;
        var completion = new TaskCompletionSource<JToken>();
        pendingScripts[requestId] = completion;
        ExecuteScriptRequest?.Invoke(this, requestId, javaScriptCode);
        return completion.Task;
    }

    public void ReportExecuteScriptResult(int requestId, JToken result, Exception exception)
    {
        if (!pendingScripts.TryRemove(requestId, out var completion))
        {
            return;
        }

        if (exception != null)
        {
            completion.TrySetException(exception);
        }
        else
        {
            completion.TrySetResult(result);
        }
    }

    public void Navigate(string url) => NavigateRequest?.Invoke(this, url);

    public void GoBack() => GoBackRequest?.Invoke(this);

    public void GoForward() => GoForwardRequest?.Invoke(this);

    public void GoHome() => Navigate(browser.StartPage);

    public void Print() => PrintRequest?.Invoke(this);

    public void Reload() => ReloadRequest?.Invoke(this);

    public void Stop() => StopRequest?.Invoke(this);

    public Task<SearchResult> Search(string searchTerm, SearchDirection direction)
    {
        var completion = new TaskCompletionSource<SearchResult>();
        Interlocked.Exchange(ref pendingSearch, completion)?.TrySetResult(new SearchResult { Aborted = true });
        SearchRequest?.Invoke(this, searchTerm, direction);
        return completion.Task;
    }

    public void StopSearch(StopSearchAction action)
    {
        Interlocked.Exchange(ref pendingSearch, null)?.TrySetResult(new SearchResult { Aborted = true });
        StopSearchRequest?.Invoke(this, action);
    }

    public void ReportSearchFinished(SearchResult result)
    {
        Interlocked.Exchange(ref pendingSearch, null)?.TrySetResult(result);
    }

    /// <summary>A page asks for a new window: as the browser's popup handling says, a new tab, a new browser, the active tab, the external browser, or nothing.</summary>
    public BrowserTabPopupRequestResult RequestPopupWindow(BrowserTabPopupRequest request)
    {
        var result = new BrowserTabPopupRequestResult();
        var existing = string.IsNullOrEmpty(request.Name) ? null : browsers.FindTabByName(request.Name);
        if (existing != null)
        {
            existing.Navigate(request.Url);
            result.Blocked = false;
            result.ExistingTab = existing;
            return result;
        }

        switch (browser.GetPopupHandlingAction(request.Disposition != PopupDisposition.NewWindow))
        {
            case PopupHandlingAction.NewTab:
                result.NewTab = browser.CreateTab(new PopupBrowserTabCreateSettings
                {
                    PopupFeatures = request.Features,
                    Name = request.Name,
                    Engine = Engine,
                    Activate = request.Disposition != PopupDisposition.BackgroundTab
                });
                result.Blocked = result.NewTab == null;
                break;
            case PopupHandlingAction.NewWindow:
                var settings = ((GarmeVan.Modules.Browsers.Browsers)browsers).CreateFloatingUiBrowserSettings(browser, request.Features);
                result.NewBrowser = browsers.CreateUiBrowser(settings, request, browser);
                result.NewTab = result.NewBrowser?.ActiveTab;
                result.Blocked = result.NewTab == null;
                break;
            case PopupHandlingAction.NavigateInActiveTab:
                Navigate(request.Url);
                result.Blocked = false;
                result.ExistingTab = this;
                break;
            case PopupHandlingAction.OpenInExternalBrowser:
                Process.Start(new ProcessStartInfo(request.Url) { UseShellExecute = true });
                break;
        }

        return result;
    }

    public void ReportNavigating(string url, bool mainFrame, bool isInPlace, string frameId)
    {
        Navigating?.Invoke(this, url, mainFrame, isInPlace);
    }

    public void ReportNavigated(string url, int responseCode, bool mainFrame, bool isInPlace, string frameId)
    {
        Navigated?.Invoke(this, url, responseCode, mainFrame, isInPlace);
    }

    /// <summary>A failed navigation is told to the listeners; all but an aborted one lead to the error page.</summary>
    public Task<NavigationFailureResult> ReportNavigationFailedAsync(string url, ChromiumErrorCode errorCode, string errorName, bool mainFrame, string frameId)
    {
        NavigationFailed?.Invoke(this, url, (int)errorCode, errorName, mainFrame);
        if (errorCode == ChromiumErrorCode.Aborted)
        {
            return Task.FromResult<NavigationFailureResult>(null);
        }

        var errorPage = ((GarmeVan.Modules.Browsers.Browsers)browsers).BrowserHelperService.GetErrorPageDataUri(new PageErrorData
        {
            Url = url,
            ErrorCode = errorCode,
            ResourceType = mainFrame ? ErrorPageUriType.MainFrame : ErrorPageUriType.SubFrame
        }, true);
        return Task.FromResult(new NavigationFailureResult { RedirectUrl = errorPage, NoHistoryEntry = true });
    }

    public bool CanMoveToBrowser(IBrowser targetBrowser)
    {
        return targetBrowser is KioskBrowser target && target != browser && target.Settings.Engine == browser.Settings.Engine;
    }

    public IBrowser MoveToBrowser(IBrowser targetBrowser)
    {
        if (!CanMoveToBrowser(targetBrowser))
        {
            return browser;
        }

        browser.DetachTab(this);
        browser = (KioskBrowser)targetBrowser;
        browser.AttachTab(this);
        BrowserChanged?.Invoke(this, browser);
        return browser;
    }

    public void ToggleDevTools() => DevToolsUnit?.Toggle();

    private bool Set<T>(ref T field, T value, BrowserTabPropertyChangedEventHandler<T> changed)
    {
        lock (syncRoot)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
        }

        changed?.Invoke(this, value);
        return true;
    }
}
