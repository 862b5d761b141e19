/*
 * Hosts a WebView2 browser control in a tab, creating it asynchronously on the shared UI
 * dispatcher when the tab is built. Create resolves a BrowserForm from the container with this
 * tab, its bounds and its DevTools unit injected, waits up to 30 seconds for its CoreWebView2 and
 * publishes it through GetCoreWebView. Closing the tab sets a volatile flag and cancels the
 * pending task; Create checks that flag after each wait and releases the control itself when
 * closing wins the race. A creation failure on an open tab is logged, passed to awaiters and
 * terminates the runtime.
 */
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Logger;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;

internal sealed class WebViewTab : BrowserTab
{
    private BrowserForm browserControl;
    private readonly SharedWindowDispatcher uiTaskScheduler;
    private readonly IDevTools devTools;
    private readonly TaskCompletionSource<CoreWebView2> coreWebView2TaskCompletionSource;
    /// <summary>
    /// Volatile so each check in Create sees the latest value set by OnClosing.
    /// </summary>
    private volatile bool cancelled;
    private static readonly TimeSpan CoreWebView2CreateTimeout = TimeSpan.FromSeconds(30);

    public WebViewTab(BrowserTabCreateSettings settings, KioskBrowser browser, IContainer container, IBrowsers browsers,
        GarmeVan.Modules.Contracts.Windows.IWindows windows, IDevTools devTools, ILogger logger, IRuntime runtime)
        : base(settings, browser, browsers, windows, devTools)
    {
        this.devTools = devTools;
        this.uiTaskScheduler = KnownSharedDispatchers.UI();
        this.coreWebView2TaskCompletionSource = new TaskCompletionSource<CoreWebView2>();
        this.Closing += this.OnClosing;
        var isPopup = settings is PopupBrowserTabCreateSettings;
        this.uiTaskScheduler.InvokeAsync(() => this.Create(container, logger, runtime, this.Bounds, isPopup));
    }

    internal Task<CoreWebView2> GetCoreWebView()
    {
        return this.coreWebView2TaskCompletionSource.Task;
    }

    internal void Deactivate()
    {
        this.browserControl.SubscribeWebViewEvents();
    }

    internal string GetUserAgent()
    {
        return this.BrowserHelper.EdgeUserAgent;
    }

    internal bool IsClosing()
    {
        return this.cancelled;
    }

    private void OnClosing(ITab tab)
    {
        this.cancelled = true;
        // Cancelling first makes any later TrySetResult or TrySetException in Create a no-op, so
        // awaiters see cancellation.
        coreWebView2TaskCompletionSource.TrySetCanceled();
        this.uiTaskScheduler.InvokeAsync(() =>
        {
            // The control can still be null if Create has not yet assigned it; Create then
            // releases it on its own.
            this.browserControl?.ReleaseResources();
        });
    }

    internal async Task Create(IContainer container, ILogger logger, IRuntime runtime, Rectangle bounds, bool isPopup)
    {
        try
        {
            if (this.cancelled)
                return;

            this.browserControl = container.New<BrowserForm>(
                Made.Of(parameters: Parameters.Of
                    .Type<WebViewTab>(request => this)
                    .Type<Rectangle>(request => bounds)
                    .Type<IDevToolCapableUnit>(request => this.DevToolsUnit)),
                RegistrySharing.CloneButKeepCache);

            this.browserControl.EnsureHandleCreated();

            var coreWebView2Task = this.browserControl.GetCoreWebView2Async();

            // Whichever task finishes first is returned; if the delay wins, the timeout exception
            // below lands in the catch block.
            var completedTask = await Task.WhenAny(coreWebView2Task, Task.Delay(CoreWebView2CreateTimeout));

            if (completedTask != coreWebView2Task)
            {
                throw new TimeoutException(string.Format(Strings.TimeoutForCreatingCoreWebView2, CoreWebView2CreateTimeout.TotalSeconds));
            }

            var coreWebView2 = await coreWebView2Task;

            if (this.cancelled)
            {
                this.browserControl.ReleaseResources();
                return;
            }

            // Only non-popup tabs subscribe WebView events here, and this happens before the task
            // completes for awaiters.
            if (!isPopup)
            {
                this.Deactivate();
            }

            this.coreWebView2TaskCompletionSource.TrySetResult(coreWebView2);

            this.browserControl.SetWindow(this.Browser.Window);
            coreWebView2Task = null;
        }
        catch (Exception ex)
        {
            // Failures caused by the tab closing mid-creation are only logged verbosely and do not
            // terminate the runtime.
            if (this.cancelled)
            {
                logger.Verbose($"Could not create WebView2. EdgeTab {this.Id} was closed.");
                this.browserControl?.ReleaseResources();
                return;
            }

            logger.Error($"Failed to create WebView2: {ex}");
            this.coreWebView2TaskCompletionSource.TrySetException(ex);
            runtime.Terminate();
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Detaching stops OnClosing from running after disposal.
        this.Closing -= this.OnClosing;
        this.devTools.UnregisterDevToolCapability(this.DevToolsUnit);
        this.uiTaskScheduler.Dispose();
    }
}
