using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Resources;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The engine-independent part of a browser tab: its state and change events, the requests it hands to its engine
/// (navigate, script, search, print, ...) and the reports the engine makes back. It attaches itself to its browser.
/// </summary>
internal abstract class BrowserTab : Resource, ITab
{
    private readonly KioskBrowser browser;
    private readonly IBrowsers browsers;
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JToken>> pendingScripts = new ConcurrentDictionary<int, TaskCompletionSource<JToken>>();
    private TaskCompletionSource<SearchResult> pendingSearch;
    private int lastScriptId;
    private int closed;
    private bool canGoBack, canGoForward, isActive, isLoading, isMuted, isVisible;
    private string favIcon, title, url;
    private float zoomFactor = 1;
    private Rectangle bounds;
    private long windowHandle;

    protected BrowserTab(BrowserTabCreateSettings settings, KioskBrowser browser, IContainer container)
        : base(Guid.NewGuid().ToString())
    {
        this.browser = browser;
        Name = settings.Name;
        Engine = settings.Engine;
        Sandbox = settings.Sandbox.GetValueOrDefault();
        PopupFeatures = (settings as PopupBrowserTabCreateSettings)?.PopupFeatures;
        url = settings.InitialUrl;
        BrowserConfig = container.Resolve<IBrowserHelper>();
        browsers = container.Resolve<IBrowsers>();
        browser.AttachTab(this);
    }

    /// <summary>The browser helper (user agents, URL checks) the engine asks.</summary>
    protected IBrowserHelper BrowserConfig { get; }

    public string Name { get; }
    public IDevToolCapableUnit DevToolsUnit { get; set; }
    public BrowserTabEngine Engine { get; }
    public bool Sandbox { get; }
    public PopupFeatures PopupFeatures { get; }
    public IBrowser Browser => browser;
    public IWindow Window => browser.HasUI ? browser.Window : null;
    public bool IsFocused => isActive && isVisible;
    public bool IsStartPage => string.Equals(url, browser.StartPage, StringComparison.OrdinalIgnoreCase);

    public bool CanGoBack { get => canGoBack; set => Set(ref canGoBack, value, CanGoBackChanged); }
    public bool CanGoForward { get => canGoForward; set => Set(ref canGoForward, value, CanGoForwardChanged); }
    public string FavIcon { get => favIcon; set => Set(ref favIcon, value, FavIconChanged); }
    public bool IsLoading { get => isLoading; set => Set(ref isLoading, value, IsLoadingChanged); }
    public bool IsMuted { get => isMuted; set => Set(ref isMuted, value, IsMutedChanged); }
    public string Title { get => title; set => Set(ref title, value, TitleChanged); }
    public string Url { get => url; set => Set(ref url, value, UrlChanged); }
    public float ZoomFactor { get => zoomFactor; set => Set(ref zoomFactor, value, ZoomFactorChanged); }
    public Rectangle Bounds { get => bounds; set => Set(ref bounds, value, BoundsChanged); }
    public long WindowHandle { get => windowHandle; set => Set(ref windowHandle, value, WindowHandleChanged); }
    public bool IsVisible => isVisible;

    public bool IsActive
    {
        get => isActive;
        set
        {
            Set(ref isActive, value, IsActiveChanged);
            Set(ref isVisible, value, IsVisibleChanged);
        }
    }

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
    private event BrowserTabPropertyChangedEventHandler<bool> FloatingChanged;

    internal void AddFloatingChangedHandler(BrowserTabPropertyChangedEventHandler<bool> handler) => FloatingChanged += handler;

    internal void RemoveFloatingChangedHandler(BrowserTabPropertyChangedEventHandler<bool> handler) => FloatingChanged -= handler;

    public Task Close()
    {
        if (Interlocked.Exchange(ref closed, 1) != 0)
            return Remove();

        Closing?.Invoke(this);
        browser.DetachTab(this);
        Closed?.Invoke(this);
        return Remove();
    }

    public Task<JToken> ExecuteScript(string javaScriptCode)
    {
        int id = Interlocked.Increment(ref lastScriptId);
        var result = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
        pendingScripts[id] = result;
        ExecuteScriptRequest?.Invoke(this, id, javaScriptCode);
        return result.Task;
    }

    public void ReportExecuteScriptResult(int requestId, JToken result, Exception exception)
    {
        if (!pendingScripts.TryRemove(requestId, out var pending))
            return;
        if (exception != null)
            pending.TrySetException(exception);
        else
            pending.TrySetResult(result);
    }

    public void Navigate(string url) => NavigateRequest?.Invoke(this, url);
    public void GoBack() => GoBackRequest?.Invoke(this);
    public void GoForward() => GoForwardRequest?.Invoke(this);
    public void GoHome() => Navigate(browser.StartPage);
    public void Print() => PrintRequest?.Invoke(this);
    public void Reload() => ReloadRequest?.Invoke(this);
    public void Stop() => StopRequest?.Invoke(this);
    public void ToggleDevTools() => DevToolsUnit?.Toggle();

    public BrowserTabPopupRequestResult RequestPopupWindow(BrowserTabPopupRequest request)
    {
        var result = new BrowserTabPopupRequestResult();
        bool asTab = request.Disposition == PopupDisposition.ForegroundTab || request.Disposition == PopupDisposition.BackgroundTab;
        switch (browser.GetPopupHandlingAction(asTab))
        {
            case PopupHandlingAction.NewTab:
                browser.OpenPopupTab(request, false);
                result.NewTab = browser.Tabs.LastOrDefault();
                break;
            case PopupHandlingAction.NewWindow:
                result.NewBrowser = browsers.CreateUiBrowser(browsers.CreateFloatingUiBrowserSettings(browser, request.Features), request, browser);
                result.NewTab = result.NewBrowser?.ActiveTab;
                break;
            case PopupHandlingAction.NavigateInActiveTab:
                Navigate(request.Url);
                result.ExistingTab = this;
                break;
        }
        result.Blocked = result.NewTab == null && result.ExistingTab == null;
        return result;
    }

    public void ReportNavigating(string url, bool mainFrame, bool isInPlace, string frameId)
    {
        if (mainFrame)
            IsLoading = true;
        Navigating?.Invoke(this, url, mainFrame, isInPlace);
    }

    public void ReportNavigated(string url, int responseCode, bool mainFrame, bool isInPlace, string frameId)
    {
        if (mainFrame)
        {
            Url = url;
            IsLoading = false;
        }
        Navigated?.Invoke(this, url, responseCode, mainFrame, isInPlace);
    }

    public Task<NavigationFailureResult> ReportNavigationFailedAsync(string url, ChromiumErrorCode errorCode, string errorName, bool mainFrame, string frameId)
    {
        if (mainFrame)
            IsLoading = false;
        NavigationFailed?.Invoke(this, url, (int)errorCode, errorName, mainFrame);
        return Task.FromResult(new NavigationFailureResult
        {
            RedirectUrl = BrowserConfig.GetErrorPageDataUri(new PageErrorData { Url = url, ErrorCode = errorCode, ResourceType = mainFrame ? ErrorPageUriType.MainFrame : ErrorPageUriType.SubFrame }, Engine == BrowserTabEngine.Edge)
        });
    }

    public Task<SearchResult> Search(string searchTerm, SearchDirection direction)
    {
        var search = new TaskCompletionSource<SearchResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        Interlocked.Exchange(ref pendingSearch, search)?.TrySetResult(new SearchResult { Aborted = true });
        SearchRequest?.Invoke(this, searchTerm, direction);
        return search.Task;
    }

    public void StopSearch(StopSearchAction action) => StopSearchRequest?.Invoke(this, action);

    public void ReportSearchFinished(SearchResult result) => Interlocked.Exchange(ref pendingSearch, null)?.TrySetResult(result);

    public bool CanMoveToBrowser(IBrowser targetBrowser) => false;

    public IBrowser MoveToBrowser(IBrowser targetBrowser) => throw new NotSupportedException();

    private void Set<T>(ref T field, T value, BrowserTabPropertyChangedEventHandler<T> changed)
    {
        if (Equals(field, value))
            return;
        field = value;
        changed?.Invoke(this, value);
    }
}
