/*
 * Declares the RPC contract for one browser tab under its own lifetime name, extending IResource.
 * Most settable state properties have a matching Changed event. Request events carry commands such
 * as navigate, print or search to whatever renders the tab. Report methods carry navigation,
 * script and search outcomes back. Task-returning calls such as ExecuteScript and Search sit
 * beside Report methods that take a request id or a result of the same type, so an implementation
 * can pair each outcome with its call.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Browsers
{
  [RPC(LifeTimeName = "garmeVan.browsers.browser.tab")]
  public interface ITab : IResource
  {
    [RPC] string Name { get; }
    /// <summary>
    /// Unlike Name, DevToolsUnit is settable, so a dev-tools unit can be attached after the tab
    /// exists.
    /// </summary>
    [RPC] IDevToolCapableUnit DevToolsUnit { get; set; }

    #region Public Properties

    // General properties

    [RPC] bool CanGoBack { get; set; }
    [RPC] bool CanGoForward { get; set; }
    [RPC] string FavIcon { get; set; }
    [RPC] bool IsActive { get; set; }
    [RPC] bool IsLoading { get; set; }
    [RPC] bool IsMuted { get; set; }
    [RPC] string Title { get; set; }
    [RPC] string Url { get; set; }
    [RPC] float ZoomFactor { get; set; }
    [RPC] Rectangle Bounds { get; set; }
    [RPC] long WindowHandle { get; set; }
    /// <summary>
    /// Window is read-only and marked Instanced, while WindowHandle is a settable raw handle with
    /// its own WindowHandleChanged event.
    /// </summary>
    [RPC(CacheType = CacheType.Instanced)]
    IWindow Window { get; }


    [RPC] bool IsVisible { get; }
    [RPC] bool Sandbox { get; }
    [RPC] bool IsFocused { get; }

    /// <summary>
    /// Engine is marked Constant, so the contract treats it as fixed for the life of the tab.
    /// </summary>
    [RPC(CacheType = CacheType.Constant)]
    BrowserTabEngine Engine { get; }

    [RPC] IBrowser Browser { get; }

    [RPC]
    PopupFeatures PopupFeatures { get; }

    #endregion Public Properties

    #region Public Events

    // Commands

    [RPC] event BrowserTabRequestEventHandler GoBackRequest;
    [RPC] event BrowserTabRequestEventHandler GoForwardRequest;
    [RPC] event BrowserTabRequestEventHandler<string> NavigateRequest;
    /// <summary>
    /// The int argument has the same type as the requestId of ReportExecuteScriptResult, which lets
    /// a reply be tied to the ExecuteScript call that raised this request.
    /// </summary>
    [RPC] event BrowserTabRequestEventHandler<int, string> ExecuteScriptRequest;
    [RPC] event BrowserTabRequestEventHandler PrintRequest;
    [RPC] event BrowserTabRequestEventHandler ReloadRequest;
    [RPC] event BrowserTabRequestEventHandler StopRequest;
    [RPC] event BrowserTabRequestEventHandler<string, SearchDirection> SearchRequest;
    [RPC] event BrowserTabRequestEventHandler<StopSearchAction> StopSearchRequest;
    /// <summary>
    /// Closed and Closing share one delegate type, so their handlers get the same arguments before
    /// and after closing.
    /// </summary>
    [RPC] event BrowserTabClosedEventHandler Closed;
    [RPC] event BrowserTabClosedEventHandler Closing;

    // Navigation Events

    [RPC] event BrowserTabNavigatedEventHandler Navigated;
    [RPC] event BrowserTabNavigatingEventHandler Navigating;
    [RPC] event BrowserTabNavigationFailedEventHandler NavigationFailed;

    // Other Events

    [RPC] event BrowserTabPropertyChangedEventHandler<bool> CanGoBackChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<bool> CanGoForwardChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<string> FavIconChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<bool> IsActiveChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<bool> IsLoadingChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<bool> IsMutedChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<string> TitleChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<string> UrlChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<float> ZoomFactorChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<Rectangle> BoundsChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<IBrowser> BrowserChanged;

    #endregion Public Events

    #region Public Methods

    // General methods

    [RPC] Task Close();
    /// <summary>
    /// The result is a JToken, so any JSON value the script yields fits.
    /// </summary>
    [RPC] Task<JToken> ExecuteScript(string javaScriptCode);
    /// <summary>
    /// Takes both a result and an exception, so a failed script can be reported under the same
    /// requestId as a success.
    /// </summary>
    [RPC] void ReportExecuteScriptResult(int requestId, JToken result, Exception exception);
    [RPC] void Navigate(string url);
    [RPC] void GoBack();
    [RPC] void GoForward();
    [RPC] void GoHome();
    /// <summary>
    /// IsStartPage sits among the methods but is a read-only property.
    /// </summary>
    [RPC] bool IsStartPage { get; }
    [RPC] void Print();
    [RPC] void Reload();
    [RPC] void Stop();

    [RPC] event BrowserTabPropertyChangedEventHandler<long> WindowHandleChanged;
    [RPC] event BrowserTabPropertyChangedEventHandler<bool> IsVisibleChanged;
    [RPC] BrowserTabPopupRequestResult RequestPopupWindow(BrowserTabPopupRequest request);

    /// <summary>
    /// Marked one-way, so the reporter does not wait for the tab. The mainFrame flag and frameId
    /// separate subframe loads from top-level ones.
    /// </summary>
    [RPC(IsOneWay = true)]
    void ReportNavigating(string url, bool mainFrame, bool isInPlace, string frameId);

    [RPC(IsOneWay = true)]
    void ReportNavigated(string url, int responseCode, bool mainFrame, bool isInPlace, string frameId);

    /// <summary>
    /// Unlike the one-way reports, this awaits a NavigationFailureResult, so the reporter learns
    /// whether to skip the history entry or redirect.
    /// </summary>
    [RPC]
    Task<NavigationFailureResult> ReportNavigationFailedAsync(string url, ChromiumErrorCode errorCode, string errorName, bool mainFrame, string frameId);
    /// <summary>
    /// Returns a Task of SearchResult, the same type that ReportSearchFinished takes.
    /// </summary>
    [RPC]
    Task<SearchResult> Search(string searchTerm, SearchDirection direction);

    [RPC]
    void StopSearch(StopSearchAction action);

    [RPC]
    void ReportSearchFinished(SearchResult result);
    /// <summary>
    /// CanMoveToBrowser lets a caller test a target before calling MoveToBrowser.
    /// </summary>
    [RPC] bool CanMoveToBrowser(IBrowser targetBrowser);
    [RPC] IBrowser MoveToBrowser(IBrowser targetBrowser);
    [RPC] void ToggleDevTools();

    #endregion Public Methods
  }
}
