/*
 * A browser resource that owns an ordered list of tabs, relays their events as its own, and tracks
 * readiness, visibility, bounds, printing, the search bar and fullscreen state. The constructor
 * derives an id from the settings, fills in missing settings, registers with the session and
 * subscribes to work-area changes. Tabs enter and leave through AttachTab and DetachTab, which
 * wire or unwire the relay handlers, pick a new active tab and react when the last tab goes. Most
 * state sits behind one lock shared by all browsers. Readiness latches once both the UI window
 * handle, when there is a UI, and some tab's window handle are known. Teardown runs through
 * OnRemoveResource or Dispose, whichever comes first, and both raise Closing only once.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Browsers;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Resources;
using IdIntValue = GarmeVan.Common.IdIntValue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class KioskBrowser : Resource, IBrowser, IResource, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable
{
  /// <summary>
  /// Shared by every instance; each constructor call draws the next value, which becomes the hex
  /// suffix of the resource id.
  /// </summary>
  private static readonly IdIntValue m_InstanceIdCounter = new IdIntValue(0);
  /// <summary>
  /// Drawn only for private-browsing browsers, so each of them gets a distinct "user-data_N" label.
  /// </summary>
  private static readonly IdIntValue m_PrivateLabelCounter = new IdIntValue(0);
  /// <summary>
  /// Collection that owns this browser; it also supplies the logger, window, session, URL-blocker,
  /// area and taskbar services used here.
  /// </summary>
  private readonly GarmeVan.Modules.Browsers.Browsers m_Browsers;
  private readonly IContainer m_Container;
  /// <summary>
  /// This is Browsers.SyncRoot, a single lock shared by all browsers. Events raised inside the lock
  /// run their handlers while it is held, and C# locks are reentrant, so nested property reads on
  /// the same thread do not block.
  /// </summary>
  private readonly object m_SyncLock;
  /// <summary>
  /// Set only by Dispose. DetachTab checks it so that tabs closed during disposal do not trigger
  /// reactivation or a replacement tab.
  /// </summary>
  private bool m_IsDisposed;
  /// <summary>
  /// Set by whichever of OnRemoveResource or Dispose runs first; that check makes Closing fire
  /// once. Once it is set, CreateTab returns null and the URL filter set is no longer created
  /// lazily.
  /// </summary>
  private bool m_IsDestroyed;
  /// <summary>
  /// Latches: UpdateIsReady returns early once this is true, and no shown code clears it.
  /// </summary>
  private bool m_IsReady;
  private bool m_IsVisible;
  /// <summary>
  /// Local printing switch. The AllowPrinting getter also requires the global printing setting.
  /// </summary>
  private bool m_AllowPrinting = true;
  private bool m_ShowSearchBar;
  /// <summary>
  /// Requested bounds. ActualBounds replaces them with a display's work area while in fullscreen.
  /// </summary>
  private Rectangle m_Bounds;
  private IUrlBlockSet m_UrlBlockFilters;
  /// <summary>
  /// Zero means no window yet; the setter accepts only the first non-zero value.
  /// </summary>
  private long m_WindowHandle;
  private readonly IDisplays m_Displays;
  private readonly IAreas m_Areas;
  /// <summary>
  /// Holds the private label, which is non-null only when SetPrivateLabel has been called, as the
  /// constructor does for private browsing.
  /// </summary>
  private string m_SessionId;
  /// <summary>
  /// List order defines the next/previous order for tab cycling and the neighbour chosen when an
  /// active tab is removed. It is guarded by m_SyncLock.
  /// </summary>
  private readonly List<ITab> m_TabList = new List<ITab>();
  private BrowserPropertyChangedEventHandler<ITab> m_ActiveTabChangedEvent;
  private BrowserPropertyChangedEventHandler<bool> m_IsVisibleChangedEvent;
  private BrowserPropertyChangedEventHandler<Rectangle> m_BoundsChangedEvent;
  private BrowserPropertyChangedEventHandler<Rectangle> m_ActualBoundsChangedEvent;
  private BrowserPropertyChangedEventHandler<bool> m_AllowPrintingChangedEvent;
  private BrowserPropertyChangedEventHandler<bool> m_IsReadyChangedEvent;
  private BrowserPropertyChangedEventHandler<long> m_WindowHandleChangedEvent;
  private BrowserPropertyChangedEventHandler<string> m_TitleChangedEvent;
  private BrowserTabAddedEventHandler m_TabAdded;
  private BrowserTabRemovedEventHandler m_TabRemoved;
  private BrowserClosedEventHandler m_ClosedEvent;
  private BrowserClosedEventHandler m_ClosingEvent;
  private BrowserTabNavigatedEventHandler m_NavigatedEvent;
  private BrowserTabNavigatingEventHandler m_NavigatingEvent;
  private BrowserTabNavigationFailedEventHandler m_NavigationFailedEvent;
  private BrowserTabPropertyChangedEventHandler<string> m_UrlChangedEvent;
  private BrowserPropertyChangedEventHandler<bool> m_ShowSearchBarChangedEvent;
  /// <summary>
  /// Mutable: NormalizeSettings fills in position and size and rewrites several UI flags in place.
  /// </summary>
  private readonly BrowserSettings m_Settings;
  /// <summary>
  /// Resolved from the window service when WindowHandle is first set; null until then.
  /// </summary>
  private IWindow m_Window;
  private DateTime m_LastUsed;
  private FullScreenExitView m_FullscreenExitView;
  /// <summary>
  /// Non-null exactly while in fullscreen; IsFullscreen is defined by this field.
  /// </summary>
  private BrowserFullscreenSettings m_FullscreenSettings;
  private BrowserPropertyChangedEventHandler<bool> m_IsFullscreenChangedEvent;

  /// <summary>
  /// The base id is computed by the static InstanceId before any field is assigned. ApplySettings
  /// must come after m_Browsers and m_Settings are set, because the size and position defaults read
  /// the area service and the list of UI browsers.
  /// </summary>
  public KioskBrowser(GarmeVan.Modules.Browsers.Browsers browsers, BrowserSettings settings, IContainer container)
    : base(KioskBrowser.InstanceId(settings))
  {
    this.m_Browsers = browsers;
    this.m_Areas = Resolver.Resolve<IAreas>(container);
    this.m_Displays = Resolver.Resolve<IDisplays>(container);
    this.m_Container = container;
    this.m_Settings = settings;
    this.m_SyncLock = GarmeVan.Modules.Browsers.Browsers.SyncRoot;
    // A missing PrivateBrowsing value counts as false.
    if (settings.PrivateBrowsing.GetValueOrDefault())
      this.SetPrivateLabel(string.Format("user-data_{0}", KioskBrowser.m_PrivateLabelCounter.Next));
    this.ApplySettings();
    // If no session matches the name, the null-conditional skips registration and nothing fails
    // here.
    browsers.SessionService.GetSessionByName(settings.Session)?.AddResourcesToRemoveWhenEnding((IResource) this, -3);
    // This subscription is removed again in OnRemoveResource.
    this.m_Areas.WorkAreaChanged += new WorkAreaChangedEventHandler(this.OnWorkAreaChanged);
  }

  internal string GetPrivateLabel()
  {
    return this.m_SessionId;
  }

  internal void SetPrivateLabel(string label)
  {
    this.m_SessionId = label;
  }

  /// <summary>
  /// True only once a label has been stored, normally because the browser was created with private
  /// browsing.
  /// </summary>
  internal bool HasPrivateLabel()
  {
    return this.GetPrivateLabel() != null;
  }

  /// <summary>
  /// The id is formatted as c_{wp|ws}_{h|w}_{counter in 5 hex digits}. For example, an embedded UI
  /// browser whose counter yields 26 gets "c_wp_h_0001A", and a headless browser without a parent
  /// window given 3 gets "c_ws_w_00003".
  /// </summary>
  private static string InstanceId(BrowserSettings settings)
  {
    bool isUi = settings is UiBrowserSettings;
    // A parent handle counts only when it is present and positive, matching IsEmbedded.
    bool isEmbedded = settings.ParentWindowHandle.HasValue && settings.ParentWindowHandle.Value > 0;
    int number = KioskBrowser.m_InstanceIdCounter.Next;
    return string.Format("c_{0}_{1}_{2:X5}", isEmbedded ? "wp" : "ws", isUi ? "h" : "w", number);
  }

  /// <summary>
  /// Only fullscreen or embedded browsers republish their ActualBounds on a work-area change; a
  /// windowed, non-embedded browser ignores it.
  /// </summary>
  private void OnWorkAreaChanged()
  {
    if (!this.IsFullscreen)
    {
      if (!this.IsEmbedded)
        return;
    }
    // Copying the delegate to a local means a concurrent unsubscribe cannot null the field between
    // the check and the call. Later handlers follow the same pattern.
    BrowserPropertyChangedEventHandler<Rectangle> actualBoundsChangedEvent = this.m_ActualBoundsChangedEvent;
    if (actualBoundsChangedEvent == null)
      return;
    actualBoundsChangedEvent(this, this.ActualBounds);
  }

  /// <summary>
  /// Blocks the caller until the browser is ready. If the browser is or becomes destroyed, Wait
  /// throws an AggregateException that wraps the InvalidOperationException. Task.Run with a
  /// Func&lt;Task&gt; unwraps the inner task, so the wait covers the readiness task itself.
  /// </summary>
  public void WaitUntilReady()
  {
    Task.Run(new Func<Task>(this.WhenReady)).Wait();
  }

  /// <summary>
  /// Returns a task that completes when IsReadyChanged fires, faults when Closed fires, or is
  /// already finished if the state is known.
  /// </summary>
  public Task WhenReady()
  {
    KioskBrowser.ReadyWaiter waiter = new KioskBrowser.ReadyWaiter();
    waiter.browser = this;
    waiter.tcs = new TaskCompletionSource<bool>();
    lock (this.m_SyncLock)
    {
      // Subscribing before checking the state, under the shared lock, means a ready or closed
      // transition between the check and the subscribe cannot be missed.
      this.IsReadyChanged += new BrowserPropertyChangedEventHandler<bool>(waiter.OnIsReadyChanged);
      this.Closed += new BrowserClosedEventHandler(waiter.OnClosed);
      // Destroyed wins over ready, so a browser that became ready and was then closed yields a
      // faulted task.
      if (this.IsDestroyed || this.IsReady)
      {
        waiter.Unsubscribe();
        return this.IsDestroyed ? Task.FromException((Exception) new InvalidOperationException("Browser destroyed")) : Task.CompletedTask;
      }
    }
    return waiter.tcs.Task;
  }

  /// <summary>
  /// A non-embedded browser always closes when its last tab goes. An embedded one closes only if it
  /// shows a toolbar with a close-window button; otherwise HandleLastTabClosed opens a new tab
  /// instead.
  /// </summary>
  private bool CanCloseWhenEmpty()
  {
    if (!this.IsEmbedded)
      return true;
    return this.ShowsToolBar() && this.m_Settings.Ui.ShowCloseWindowButton.GetValueOrDefault();
  }

  /// <summary>
  /// Lock-free subscription: read the delegate, combine in the new handler, and publish with
  /// CompareExchange. The loop retries if another thread swapped the field in between. Every event
  /// below uses the same pattern.
  /// </summary>
  public event BrowserPropertyChangedEventHandler<ITab> ActiveTabChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<ITab> current = this.m_ActiveTabChangedEvent;
      BrowserPropertyChangedEventHandler<ITab> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<ITab> updated = (BrowserPropertyChangedEventHandler<ITab>) Delegate.Combine(expected, value);
        // CompareExchange returns the value it found, so equality with expected means this
        // thread's update was stored.
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<ITab>>(ref this.m_ActiveTabChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<ITab> current = this.m_ActiveTabChangedEvent;
      BrowserPropertyChangedEventHandler<ITab> expected;
      do
      {
        expected = current;
        // Delegate.Remove drops the last matching invocation and returns the list unchanged if the
        // handler is absent, so removing an unknown handler is harmless.
        BrowserPropertyChangedEventHandler<ITab> updated = (BrowserPropertyChangedEventHandler<ITab>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<ITab>>(ref this.m_ActiveTabChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserPropertyChangedEventHandler<bool> IsVisibleChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsVisibleChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsVisibleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsVisibleChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsVisibleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserPropertyChangedEventHandler<Rectangle> BoundsChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<Rectangle> current = this.m_BoundsChangedEvent;
      BrowserPropertyChangedEventHandler<Rectangle> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<Rectangle> updated = (BrowserPropertyChangedEventHandler<Rectangle>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<Rectangle>>(ref this.m_BoundsChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<Rectangle> current = this.m_BoundsChangedEvent;
      BrowserPropertyChangedEventHandler<Rectangle> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<Rectangle> updated = (BrowserPropertyChangedEventHandler<Rectangle>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<Rectangle>>(ref this.m_BoundsChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Raised from the Bounds setter when not in fullscreen, from SetFullscreen, and from
  /// OnWorkAreaChanged.
  /// </summary>
  public event BrowserPropertyChangedEventHandler<Rectangle> ActualBoundsChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<Rectangle> current = this.m_ActualBoundsChangedEvent;
      BrowserPropertyChangedEventHandler<Rectangle> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<Rectangle> updated = (BrowserPropertyChangedEventHandler<Rectangle>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<Rectangle>>(ref this.m_ActualBoundsChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<Rectangle> current = this.m_ActualBoundsChangedEvent;
      BrowserPropertyChangedEventHandler<Rectangle> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<Rectangle> updated = (BrowserPropertyChangedEventHandler<Rectangle>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<Rectangle>>(ref this.m_ActualBoundsChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserPropertyChangedEventHandler<bool> AllowPrintingChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_AllowPrintingChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_AllowPrintingChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_AllowPrintingChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_AllowPrintingChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Fires at most once, always with true, because m_IsReady latches.
  /// </summary>
  public event BrowserPropertyChangedEventHandler<bool> IsReadyChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsReadyChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsReadyChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsReadyChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsReadyChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserPropertyChangedEventHandler<long> WindowHandleChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<long> current = this.m_WindowHandleChangedEvent;
      BrowserPropertyChangedEventHandler<long> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<long> updated = (BrowserPropertyChangedEventHandler<long>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<long>>(ref this.m_WindowHandleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<long> current = this.m_WindowHandleChangedEvent;
      BrowserPropertyChangedEventHandler<long> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<long> updated = (BrowserPropertyChangedEventHandler<long>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<long>>(ref this.m_WindowHandleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Raised when a tab becomes active and when any attached tab's title changes. Each time it
  /// carries the browser's Title, not the changed tab's title.
  /// </summary>
  public event BrowserPropertyChangedEventHandler<string> TitleChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<string> current = this.m_TitleChangedEvent;
      BrowserPropertyChangedEventHandler<string> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<string> updated = (BrowserPropertyChangedEventHandler<string>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<string>>(ref this.m_TitleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<string> current = this.m_TitleChangedEvent;
      BrowserPropertyChangedEventHandler<string> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<string> updated = (BrowserPropertyChangedEventHandler<string>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<string>>(ref this.m_TitleChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserTabAddedEventHandler TabAdded
  {
    add
    {
      BrowserTabAddedEventHandler current = this.m_TabAdded;
      BrowserTabAddedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabAddedEventHandler updated = (BrowserTabAddedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabAddedEventHandler>(ref this.m_TabAdded, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabAddedEventHandler current = this.m_TabAdded;
      BrowserTabAddedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabAddedEventHandler updated = (BrowserTabAddedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabAddedEventHandler>(ref this.m_TabAdded, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserTabRemovedEventHandler TabRemoved
  {
    add
    {
      BrowserTabRemovedEventHandler current = this.m_TabRemoved;
      BrowserTabRemovedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabRemovedEventHandler updated = (BrowserTabRemovedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabRemovedEventHandler>(ref this.m_TabRemoved, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabRemovedEventHandler current = this.m_TabRemoved;
      BrowserTabRemovedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabRemovedEventHandler updated = (BrowserTabRemovedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabRemovedEventHandler>(ref this.m_TabRemoved, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Raised only by Dispose, after the tabs have been closed and the URL filter set removed.
  /// ReadyWaiter listens here to fail pending waits.
  /// </summary>
  public event BrowserClosedEventHandler Closed
  {
    add
    {
      BrowserClosedEventHandler current = this.m_ClosedEvent;
      BrowserClosedEventHandler expected;
      do
      {
        expected = current;
        BrowserClosedEventHandler updated = (BrowserClosedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserClosedEventHandler>(ref this.m_ClosedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserClosedEventHandler current = this.m_ClosedEvent;
      BrowserClosedEventHandler expected;
      do
      {
        expected = current;
        BrowserClosedEventHandler updated = (BrowserClosedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserClosedEventHandler>(ref this.m_ClosedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Raised once by whichever of OnRemoveResource or Dispose runs first.
  /// </summary>
  public event BrowserClosedEventHandler Closing
  {
    add
    {
      BrowserClosedEventHandler current = this.m_ClosingEvent;
      BrowserClosedEventHandler expected;
      do
      {
        expected = current;
        BrowserClosedEventHandler updated = (BrowserClosedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserClosedEventHandler>(ref this.m_ClosingEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserClosedEventHandler current = this.m_ClosingEvent;
      BrowserClosedEventHandler expected;
      do
      {
        expected = current;
        BrowserClosedEventHandler updated = (BrowserClosedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserClosedEventHandler>(ref this.m_ClosingEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserTabNavigatedEventHandler Navigated
  {
    add
    {
      BrowserTabNavigatedEventHandler current = this.m_NavigatedEvent;
      BrowserTabNavigatedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigatedEventHandler updated = (BrowserTabNavigatedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigatedEventHandler>(ref this.m_NavigatedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabNavigatedEventHandler current = this.m_NavigatedEvent;
      BrowserTabNavigatedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigatedEventHandler updated = (BrowserTabNavigatedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigatedEventHandler>(ref this.m_NavigatedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserTabNavigatingEventHandler Navigating
  {
    add
    {
      BrowserTabNavigatingEventHandler current = this.m_NavigatingEvent;
      BrowserTabNavigatingEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigatingEventHandler updated = (BrowserTabNavigatingEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigatingEventHandler>(ref this.m_NavigatingEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabNavigatingEventHandler current = this.m_NavigatingEvent;
      BrowserTabNavigatingEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigatingEventHandler updated = (BrowserTabNavigatingEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigatingEventHandler>(ref this.m_NavigatingEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserTabNavigationFailedEventHandler NavigationFailed
  {
    add
    {
      BrowserTabNavigationFailedEventHandler current = this.m_NavigationFailedEvent;
      BrowserTabNavigationFailedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigationFailedEventHandler updated = (BrowserTabNavigationFailedEventHandler) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigationFailedEventHandler>(ref this.m_NavigationFailedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabNavigationFailedEventHandler current = this.m_NavigationFailedEvent;
      BrowserTabNavigationFailedEventHandler expected;
      do
      {
        expected = current;
        BrowserTabNavigationFailedEventHandler updated = (BrowserTabNavigationFailedEventHandler) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabNavigationFailedEventHandler>(ref this.m_NavigationFailedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Unlike the browser-level events, the sender here is the tab whose URL changed.
  /// </summary>
  public event BrowserTabPropertyChangedEventHandler<string> UrlChanged
  {
    add
    {
      BrowserTabPropertyChangedEventHandler<string> current = this.m_UrlChangedEvent;
      BrowserTabPropertyChangedEventHandler<string> expected;
      do
      {
        expected = current;
        BrowserTabPropertyChangedEventHandler<string> updated = (BrowserTabPropertyChangedEventHandler<string>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserTabPropertyChangedEventHandler<string>>(ref this.m_UrlChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserTabPropertyChangedEventHandler<string> current = this.m_UrlChangedEvent;
      BrowserTabPropertyChangedEventHandler<string> expected;
      do
      {
        expected = current;
        BrowserTabPropertyChangedEventHandler<string> updated = (BrowserTabPropertyChangedEventHandler<string>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserTabPropertyChangedEventHandler<string>>(ref this.m_UrlChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  public event BrowserPropertyChangedEventHandler<bool> ShowSearchBarChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_ShowSearchBarChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_ShowSearchBarChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_ShowSearchBarChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_ShowSearchBarChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// The setter raises ShowSearchBarChanged only on a real change, while the shared lock is still
  /// held.
  /// </summary>
  public bool ShowSearchBar
  {
    get
    {
      lock (this.m_SyncLock)
      {
        return this.m_ShowSearchBar;
      }
    }
    set
    {
      lock (this.m_SyncLock)
      {
        if (value == this.m_ShowSearchBar)
          return;
        this.m_ShowSearchBar = value;
        BrowserPropertyChangedEventHandler<bool> barChangedEvent = this.m_ShowSearchBarChangedEvent;
        if (barChangedEvent == null)
          return;
        barChangedEvent(this, value);
      }
    }
  }

  /// <summary>
  /// Returns null when the browser is destroyed, or when a tab already exists and the browser is
  /// either headless or a UI browser whose global tab limit is reached. A headless browser
  /// therefore holds one tab, and its first tab is always allowed.
  /// </summary>
  public ITab CreateTab(BrowserTabCreateSettings settings)
  {
    lock (this.m_SyncLock)
    {
      if (this.m_IsDestroyed)
        return (ITab) null;
      if (Enumerable.Any<ITab>(this.Tabs) && (this.m_Settings is HeadlessBrowserSettings || this.m_Settings is UiBrowserSettings && this.m_Browsers.CheckTabLimitReached()))
        return (ITab) null;
      ITab itab = BrowserTabFactory.Create(settings, this, this.m_Container);
      // The new tab becomes active if the caller asked, or if the list then holds exactly one tab.
      itab.IsActive = settings.Activate || this.m_TabList.Count == 1;
      // The new tab may already carry a window handle, so readiness is rechecked right away.
      this.UpdateIsReady();
      return itab;
    }
  }

  /// <summary>
  /// Always activates the new tab. It returns null under the same conditions as CreateTab.
  /// </summary>
  public ITab CreateTabForUrl(string url)
  {
    BrowserTabCreateSettings settings = new BrowserTabCreateSettings();
    settings.InitialUrl = url;
    settings.Activate = true;
    return this.CreateTab(settings);
  }

  /// <summary>
  /// Linear search that returns the first tab with a matching resource id, or null.
  /// </summary>
  public ITab FindTabById(string tabId)
  {
    lock (this.m_SyncLock)
      return Enumerable.FirstOrDefault<ITab>((IEnumerable<ITab>) this.m_TabList, (Func<ITab, bool>) (a => ((IResource) a).Id == tabId));
  }

  public ITab FindTabByWindowHandle(long hwnd)
  {
    lock (this.m_SyncLock)
      return Enumerable.FirstOrDefault<ITab>((IEnumerable<ITab>) this.m_TabList, (Func<ITab, bool>) (a => a.WindowHandle == hwnd));
  }

  public ITab FindTabByName(string name)
  {
    // A null name would otherwise match every unnamed tab whose Name is null, so null and empty
    // queries return null before searching.
    if (string.IsNullOrEmpty(name))
      return (ITab) null;
    lock (this.m_SyncLock)
      return Enumerable.FirstOrDefault<ITab>((IEnumerable<ITab>) this.m_TabList, (Func<ITab, bool>) (a => a.Name == name));
  }

  public void ActivateNextTab()
  {
    this.ActivateTabByOffset(1);
  }

  public void ActivatePreviousTab()
  {
    this.ActivateTabByOffset(-1);
  }

  /// <summary>
  /// Wraps around at both ends. With three tabs and the active one at index 2, an offset of 1 gives
  /// 3 and wraps to 0. With no active tab, IndexOf gives -1, so +1 picks index 0 and -1 gives -2,
  /// which wraps to 1.
  /// </summary>
  private void ActivateTabByOffset(int offset)
  {
    lock (this.m_SyncLock)
    {
      // With zero or one tab there is nothing to switch to.
      if (this.m_TabList.Count <= 1)
        return;
      int index = this.m_TabList.IndexOf(this.ActiveTab) + offset;
      while (index >= this.m_TabList.Count)
        index -= this.m_TabList.Count;
      while (index < 0)
        index += this.m_TabList.Count;
      this.m_TabList[index].IsActive = true;
    }
  }

  /// <summary>
  /// Logs the request, then returns the task from the base class's Remove.
  /// </summary>
  public Task Close()
  {
    this.m_Browsers.LoggerService.Verbose(StringResolver.GetString(-1889605657) + this.Id + StringResolver.GetString(-1889605641), (string) null, LogType.Browser, (IDictionary<string, string>) null);
    return this.Remove();
  }

  /// <summary>
  /// Marks the browser destroyed and raises Closing once; Dispose uses the same flag. It then
  /// unsubscribes from work-area changes, awaits the base removal, and waits until the browser
  /// window is destroyed.
  /// </summary>
  protected override async Task OnRemoveResource()
  {
    lock (this.m_SyncLock)
    {
      if (!this.m_IsDestroyed)
      {
        this.m_IsDestroyed = true;
        BrowserClosedEventHandler closingEvent = this.m_ClosingEvent;
        if (closingEvent != null)
          closingEvent(this);
      }
    }
    this.m_Areas.WorkAreaChanged -= new WorkAreaChangedEventHandler(this.OnWorkAreaChanged);
    // ConfigureAwait(false) lets the continuations run without returning to the caller's
    // synchronization context.
    await base.OnRemoveResource().ConfigureAwait(false);
    await this.WhenWindowClosed().ConfigureAwait(false);
  }

  /// <summary>
  /// Completes at once when there is no window or it is already destroyed. Otherwise it completes
  /// from the window's Destroyed event.
  /// </summary>
  private Task WhenWindowClosed()
  {
    KioskBrowser.WindowClosedWaiter waiter = new KioskBrowser.WindowClosedWaiter();
    waiter.windowClosedTcs = new TaskCompletionSource<bool>();
    Task<bool> task = waiter.windowClosedTcs.Task;
    if (this.m_Window != null && !this.m_Window.IsDestroyed)
    {
      ((IRPCLifeTimeAwareInstance) this.m_Window).Destroyed += new InstanceDestroyedEventHandler(waiter.OnWindowDestroyed);
      // Rechecking after subscribing catches a window destroyed between the first check and the
      // subscription. TrySetResult tolerates the event completing the task as well.
      if (this.m_Window.IsDestroyed)
        waiter.windowClosedTcs.TrySetResult(true);
    }
    else
      waiter.windowClosedTcs.TrySetResult(true);
    return task;
  }

  public void ReportUsage()
  {
    // Stored as UTC and written without the lock.
    this.LastUsed = DateTime.UtcNow;
  }

  /// <summary>
  /// A configured Block or OpenExternalBrowser wins. Any other or missing setting falls through.
  /// For example, with no setting, a visible tab bar, no fullscreen browser and showAsNewTab true,
  /// the result is NewTab. With some browser in fullscreen and the taskbar hidden, it is Block.
  /// </summary>
  public PopupHandlingAction GetPopupHandlingAction(bool showAsNewTab)
  {
    lock (this.m_SyncLock)
    {
      BrowserPopupHandling? popupHandling = this.m_Settings.PopupHandling;
      if (popupHandling.HasValue)
      {
        switch (popupHandling.GetValueOrDefault())
        {
          case BrowserPopupHandling.Block:
            return PopupHandlingAction.Block;
          case BrowserPopupHandling.OpenExternalBrowser:
            return PopupHandlingAction.OpenInExternalBrowser;
        }
      }
      // The non-short-circuit & evaluates AllowNewTabs even when showAsNewTab is false.
      if (this.AllowNewTabs & showAsNewTab)
        return PopupHandlingAction.NewTab;
      return this.AllowNewWindows ? PopupHandlingAction.NewWindow : PopupHandlingAction.Block;
    }
  }

  public string Name
  {
    get
    {
      return this.m_Settings.Name;
    }
  }

  public BrowserSettings Settings
  {
    get
    {
      return this.m_Settings;
    }
  }

  public string StartPage
  {
    get
    {
      return this.m_Settings.StartPage;
    }
    set
    {
      // A null or empty value is replaced by a default string from the resolver rather than stored
      // as is.
      this.m_Settings.StartPage = string.IsNullOrEmpty(value) ? StringResolver.GetString(-1889605667) : value;
    }
  }

  /// <summary>
  /// A parent handle of zero or below, or no handle, means not embedded.
  /// </summary>
  public bool IsEmbedded
  {
    get
    {
      int? parentWindowHandle;
      if (this.m_Settings.ParentWindowHandle.HasValue)
      {
        parentWindowHandle = this.m_Settings.ParentWindowHandle;
        return parentWindowHandle.Value > 0;
      }
      else
        return false;
    }
  }

  public IApplication Application
  {
    get
    {
      return this.m_Settings.Application;
    }
  }

  public IWindow Window
  {
    get
    {
      return this.m_Window;
    }
    private set
    {
      this.m_Window = value;
    }
  }

  public bool PrivateBrowsing
  {
    get
    {
      return this.m_Settings.PrivateBrowsing.GetValueOrDefault();
    }
  }

  public bool HasUI
  {
    get
    {
      return this.m_Settings is UiBrowserSettings;
    }
  }

  /// <summary>
  /// Only UI browsers allow downloads. NormalizeSettings has already cleared the button flag when
  /// downloads are disabled globally.
  /// </summary>
  public bool AllowDownloads
  {
    get
    {
      if (this.HasUI)
        return this.m_Settings.Ui.ShowDownloadsButton.GetValueOrDefault();
      return false;
    }
  }

  /// <summary>
  /// The getter also requires the global printing setting, but the setter's event reports only the
  /// local flag. A handler may therefore receive true while the getter returns false.
  /// </summary>
  public bool AllowPrinting
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_AllowPrinting && this.m_Browsers.GarmeVanSettings.Printing.Enabled;
    }
    set
    {
      lock (this.m_SyncLock)
      {
        if (this.m_AllowPrinting == value)
          return;
        this.m_AllowPrinting = value;
        BrowserPropertyChangedEventHandler<bool> printingChangedEvent = this.m_AllowPrintingChangedEvent;
        if (printingChangedEvent == null)
          return;
        printingChangedEvent(this, this.m_AllowPrinting);
      }
    }
  }

  /// <summary>
  /// While any browser is in fullscreen, new windows are allowed only if the taskbar is visible.
  /// </summary>
  public bool AllowNewWindows
  {
    get
    {
      if (this.m_Browsers.IsAnyBrowserInFullscreen)
        return this.m_Browsers.TaskbarService.IsVisible;
      return true;
    }
  }

  /// <summary>
  /// Requires a visible tab bar, which implies a UI browser, and no browser in fullscreen.
  /// </summary>
  public bool AllowNewTabs
  {
    get
    {
      if (!this.ShowsTabBar())
        return false;
      return !this.m_Browsers.IsAnyBrowserInFullscreen;
    }
  }

  private bool ShowsTabBar()
  {
    if (this.HasUI)
      return this.m_Settings.Ui.ShowTabBar.GetValueOrDefault();
    return false;
  }

  private bool ShowsToolBar()
  {
    if (this.HasUI)
      return this.m_Settings.Ui.ShowToolBar.GetValueOrDefault();
    return false;
  }

  /// <summary>
  /// True when this browser has a window and that window is activated or the window service reports
  /// no active window at all. Otherwise the active tab decides, and false is returned when there is
  /// no active tab.
  /// </summary>
  public bool IsFocused
  {
    get
    {
      lock (this.m_SyncLock)
      {
        if (this.m_Window != null && (this.m_Window.IsActivated || this.m_Browsers.WindowService.Active == null))
          return true;
        return this.ActiveTab?.IsFocused ?? false;
      }
    }
  }

  public ITab CurrentTab
  {
    get
    {
      // Always returns null; ActiveTab is the lookup that finds the active tab.
      return (ITab) null;
    }
  }

  /// <summary>
  /// Returns the first tab flagged active, or null when none is.
  /// </summary>
  public ITab ActiveTab
  {
    get
    {
      lock (this.m_SyncLock)
        return Enumerable.FirstOrDefault<ITab>((IEnumerable<ITab>) this.m_TabList, (Func<ITab, bool>) (a => a.IsActive));
    }
  }

  public bool IsVisible
  {
    get
    {
      lock (this.m_SyncLock)
      {
        return this.m_IsVisible;
      }
    }
    set
    {
      lock (this.m_SyncLock)
      {
        if (this.m_IsVisible == value)
          return;
        this.m_IsVisible = value;
        BrowserPropertyChangedEventHandler<bool> visibleChangedEvent = this.m_IsVisibleChangedEvent;
        if (visibleChangedEvent == null)
          return;
        visibleChangedEvent(this, this.m_IsVisible);
      }
    }
  }

  /// <summary>
  /// Returns a snapshot copy, so callers such as Dispose can close tabs while DetachTab changes the
  /// list.
  /// </summary>
  public ITab[] Tabs
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_TabList.ToArray();
    }
  }

  public Rectangle Bounds
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_Bounds;
    }
    // BoundsChanged always fires on a change. ActualBoundsChanged fires only outside fullscreen,
    // because in fullscreen the actual bounds come from the display, not from these bounds.
    set
    {
      lock (this.m_SyncLock)
      {
        if (this.m_Bounds == value)
          return;
        this.m_Bounds = value;
        this.m_BoundsChangedEvent?.Invoke(this, this.m_Bounds);
        if (this.IsFullscreen)
          return;
        BrowserPropertyChangedEventHandler<Rectangle> changedEvent = this.m_ActualBoundsChangedEvent;
        if (changedEvent == null)
          return;
        changedEvent(this, this.ActualBounds);
      }
    }
  }

  public Rectangle ActualBounds
  {
    get
    {
      if (!this.IsFullscreen)
        return this.Bounds;
      return this.GetFullscreenBounds();
    }
  }

  public DateTime LastUsed
  {
    get
    {
      return this.m_LastUsed;
    }
    private set
    {
      this.m_LastUsed = value;
    }
  }

  /// <summary>
  /// Write-once: a zero value, the same value, or any value after the first non-zero one is
  /// ignored. For example, 0 then 0x1234 is accepted, and a later 0x5678 is dropped.
  /// </summary>
  public long WindowHandle
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_WindowHandle;
    }
    set
    {
      lock (this.m_SyncLock)
      {
        if (this.m_WindowHandle == value || value == 0L || this.m_WindowHandle != 0L)
          return;
        this.m_WindowHandle = value;
        // The window object is looked up once, when the handle is accepted; IsFocused and the
        // fullscreen exit control rely on it.
        this.m_Window = this.m_Browsers.WindowService.FindByHandle(this.m_WindowHandle);
        this.m_WindowHandleChangedEvent?.Invoke(this, this.m_WindowHandle);
        this.UpdateIsReady();
      }
    }
  }

  public bool IsReady
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_IsReady;
    }
  }

  /// <summary>
  /// Idempotent. It raises Closing if removal has not already done so, closes every tab from a
  /// snapshot, releases the URL filter set and raises Closed, all under the lock. The base Dispose
  /// runs after the lock is released.
  /// </summary>
  public override void Dispose()
  {
    lock (this.m_SyncLock)
    {
      if (this.m_IsDisposed)
        return;
      this.m_IsDisposed = true;
      if (!this.m_IsDestroyed)
      {
        this.m_IsDestroyed = true;
        this.m_ClosingEvent?.Invoke(this);
      }
      // Because m_IsDisposed is already set, DetachTab skips reactivation and last-tab handling
      // for these closes.
      foreach (ITab tab in this.Tabs)
        tab.Close();
      if (this.m_UrlBlockFilters != null)
        this.m_Browsers.UrlBlockerService.RemoveFilterSet(this.m_UrlBlockFilters);
      this.m_ClosedEvent?.Invoke(this);
    }
    base.Dispose();
  }

  private void OnTabWindowHandleChanged(ITab tab, long windowHandle)
  {
    this.UpdateIsReady();
  }

  /// <summary>
  /// Deactivation is ignored. On activation the new active tab is published, followed by the
  /// browser title and the tab's URL.
  /// </summary>
  private void OnTabIsActiveChanged(ITab tab, bool isActive)
  {
    if (!isActive)
      return;
    this.m_ActiveTabChangedEvent?.Invoke(this, tab);
    this.m_TitleChangedEvent?.Invoke(this, this.Title);
    this.m_UrlChangedEvent?.Invoke(tab, tab.Url);
  }

  /// <summary>
  /// Subscribed only for browsers without a UI, so a headless browser's bounds follow its tab.
  /// </summary>
  private void OnTabBoundsChanged(ITab tab, Rectangle bounds)
  {
    this.Bounds = tab.Bounds;
  }

  private void OnTabFloatingChanged(ITab tab, bool isFloating)
  {
    this.UpdateIsReady();
  }

  private void OnTabTitleChanged(ITab tab, string title)
  {
    if (this.m_TitleChangedEvent == null)
      return;
    this.m_TitleChangedEvent(this, this.Title);
  }

  private void OnTabUrlChanged(ITab tab, string url)
  {
    this.m_UrlChangedEvent?.Invoke(tab, url);
  }

  private void OnTabNavigationFailed(ITab tab, string url, int errorCode, string errorText, bool isMainFrame)
  {
    this.m_NavigationFailedEvent?.Invoke(tab, url, errorCode, errorText, isMainFrame);
  }

  private void OnTabNavigated(ITab tab, string url, int statusCode, bool isMainFrame, bool isErrorPage)
  {
    this.m_NavigatedEvent?.Invoke(tab, url, statusCode, isMainFrame, isErrorPage);
  }

  private void OnTabNavigating(ITab tab, string url, bool isMainFrame, bool isRedirect)
  {
    this.m_NavigatingEvent?.Invoke(tab, url, isMainFrame, isRedirect);
  }

  /// <summary>
  /// The initial URL is the configured InitialUrl if set, else the start page when useStartPage is
  /// true, else none. A non-null URL is expanded by the environment service. A popup request adds
  /// its features and name, and the new tab is always activated.
  /// </summary>
  internal void OpenPopupTab(BrowserTabPopupRequest request, bool useStartPage)
  {
    string initialUrl = this.m_Settings.InitialUrl ?? (useStartPage ? this.m_Settings.StartPage : null);
    BrowserTabCreateSettings settings = request == null ? new BrowserTabCreateSettings() : (BrowserTabCreateSettings) new PopupBrowserTabCreateSettings()
    {
      PopupFeatures = request.Features
    };
    settings.Engine = this.m_Settings.Engine;
    settings.InitialUrl = initialUrl == null ? null : this.m_Browsers.EnvironmentService.Expand(initialUrl, (ExpandOptions) null);
    settings.Activate = true;
    settings.Name = request?.Name;
    // The created tab, or null if CreateTab refused, is not used further.
    this.CreateTab(settings);
  }

  /// <summary>
  /// Reached from DetachTab, under the lock, when the list has just become empty. A browser already
  /// destroyed does nothing.
  /// </summary>
  private void HandleLastTabClosed()
  {
    if (this.m_IsDestroyed)
      return;
    if (!this.CanCloseWhenEmpty())
    {
      this.m_Browsers.LoggerService.Verbose(StringResolver.GetString(-1889606609) + this.Id + StringResolver.GetString(-1889606651), (string) null, LogType.Browser, (IDictionary<string, string>) null);
      // A browser that may not close when empty gets a fresh start-page tab instead.
      this.OpenPopupTab((BrowserTabPopupRequest) null, true);
    }
    else
    {
      this.m_Browsers.LoggerService.Verbose(StringResolver.GetString(-1889606609) + this.Id + StringResolver.GetString(-1889606550), (string) null, LogType.Browser, (IDictionary<string, string>) null);
      this.Close();
    }
  }

  private void UpdateIsReady()
  {
    lock (this.m_SyncLock)
    {
      if (this.m_IsReady)
        return;
      // This reduces to: no UI, or a non-zero browser window handle.
      bool windowReady = !this.HasUI || this.HasUI && this.m_WindowHandle != 0L;
      // Readiness also needs at least one tab with a window. For example, a UI browser with its
      // handle set but no tab handle stays not ready until a tab reports one, and then
      // IsReadyChanged fires once.
      bool tabWindowReady = this.Tabs.Any(a => a.WindowHandle != 0L);
      this.m_IsReady = windowReady && tabWindowReady;
      if (!this.m_IsReady)
        return;
      BrowserPropertyChangedEventHandler<bool> isReadyChangedEvent = this.m_IsReadyChangedEvent;
      if (isReadyChangedEvent == null)
        return;
      isReadyChangedEvent(this, true);
    }
  }

  /// <summary>
  /// Wires every relay handler, plus bounds tracking only for browsers without a UI, then appends
  /// the tab and raises TabAdded. DetachTab must mirror this exactly. A new delegate with the same
  /// target and method compares equal, so those removals match.
  /// </summary>
  internal void AttachTab(BrowserTab tab)
  {
    lock (this.m_SyncLock)
    {
      tab.TitleChanged += new BrowserTabPropertyChangedEventHandler<string>(this.OnTabTitleChanged);
      tab.AddFloatingChangedHandler(new BrowserTabPropertyChangedEventHandler<bool>(this.OnTabFloatingChanged));
      tab.IsActiveChanged += new BrowserTabPropertyChangedEventHandler<bool>(this.OnTabIsActiveChanged);
      tab.WindowHandleChanged += new BrowserTabPropertyChangedEventHandler<long>(this.OnTabWindowHandleChanged);
      tab.Navigating += new BrowserTabNavigatingEventHandler(this.OnTabNavigating);
      tab.Navigated += new BrowserTabNavigatedEventHandler(this.OnTabNavigated);
      tab.NavigationFailed += new BrowserTabNavigationFailedEventHandler(this.OnTabNavigationFailed);
      tab.UrlChanged += new BrowserTabPropertyChangedEventHandler<string>(this.OnTabUrlChanged);
      if (!this.HasUI)
        tab.BoundsChanged += new BrowserTabPropertyChangedEventHandler<Rectangle>(this.OnTabBoundsChanged);
      this.m_TabList.Add(tab);
      this.m_TabAdded?.Invoke(this, tab);
    }
  }

  internal void DetachTab(BrowserTab tab)
  {
    lock (this.m_SyncLock)
    {
      tab.TitleChanged -= new BrowserTabPropertyChangedEventHandler<string>(this.OnTabTitleChanged);
      tab.RemoveFloatingChangedHandler(new BrowserTabPropertyChangedEventHandler<bool>(this.OnTabFloatingChanged));
      tab.IsActiveChanged -= new BrowserTabPropertyChangedEventHandler<bool>(this.OnTabIsActiveChanged);
      tab.WindowHandleChanged -= new BrowserTabPropertyChangedEventHandler<long>(this.OnTabWindowHandleChanged);
      tab.Navigating -= new BrowserTabNavigatingEventHandler(this.OnTabNavigating);
      tab.Navigated -= new BrowserTabNavigatedEventHandler(this.OnTabNavigated);
      tab.NavigationFailed -= new BrowserTabNavigationFailedEventHandler(this.OnTabNavigationFailed);
      tab.UrlChanged -= new BrowserTabPropertyChangedEventHandler<string>(this.OnTabUrlChanged);
      if (!this.HasUI)
        tab.BoundsChanged -= new BrowserTabPropertyChangedEventHandler<Rectangle>(this.OnTabBoundsChanged);
      // The position is taken before removal so that a neighbour can be chosen afterwards.
      int index = this.m_TabList.IndexOf(tab);
      this.m_TabList.Remove(tab);
      this.m_TabRemoved?.Invoke(this, tab);
      if (this.m_IsDisposed || this.m_IsDestroyed)
        return;
      // The tab keeps its own active flag after removal. If it was active, the tab before it
      // becomes active. For example, removing B at 1 from [A,B,C] activates A, removing A at 0
      // activates B, and removing C at 2 activates B.
      if (tab.IsActive)
      {
        --index;
        if (index < 0)
          index = 0;
        else if (index >= this.m_TabList.Count)
          index = this.m_TabList.Count - 1;
        // With an empty list, index 0 fails this check and nothing is activated.
        if (index >= 0 && index < this.m_TabList.Count)
          this.m_TabList[index].IsActive = true;
      }
      if (this.m_TabList.Count != 0)
        return;
      this.HandleLastTabClosed();
    }
  }

  private void ApplySettings()
  {
    // Normalizing first guarantees that X, Y, Width and Height have values before .Value is read
    // below.
    this.NormalizeSettings();
    this.m_IsVisible = this.m_Settings.Visible;
    // This runs during construction, before anyone can subscribe, so the bounds events raised here
    // reach no handler.
    this.Bounds = new Rectangle(this.m_Settings.X.Value, this.m_Settings.Y.Value, this.m_Settings.Width.Value, this.m_Settings.Height.Value);
    if (!CollectionChecks.HasItemsArray<UrlBlockFilter>(this.m_Settings.UrlBlockFilters))
      return;
    // The getter creates the filter set on first use, so a set exists only when filters are
    // configured or requested.
    this.UrlBlockFilters.AddFilters(this.m_Settings.UrlBlockFilters);
  }

  /// <summary>
  /// Created lazily under the lock. After destruction no new set is made, and the stored one,
  /// possibly null, is returned.
  /// </summary>
  public IUrlBlockSet UrlBlockFilters
  {
    get
    {
      lock (this.m_SyncLock)
      {
        if (!this.m_IsDestroyed)
        {
          if (this.m_UrlBlockFilters == null)
            this.m_UrlBlockFilters = this.m_Browsers.UrlBlockerService.CreateFilterSet();
        }
        return this.m_UrlBlockFilters;
      }
    }
  }

  /// <summary>
  /// Width and Height are filled before X and Y because the X and Y defaults read Width.Value and
  /// Height.Value for centring.
  /// </summary>
  private void NormalizeSettings()
  {
    this.m_Settings.Width = new int?(this.m_Settings.Width ?? this.GetDefaultWidth());
    this.m_Settings.Height = new int?(this.m_Settings.Height ?? this.GetDefaultHeight());
    this.m_Settings.X = new int?(this.m_Settings.X ?? this.GetDefaultX());
    this.m_Settings.Y = new int?(this.m_Settings.Y ?? this.GetDefaultY());
    BrowserUiConfig ui = this.m_Settings.Ui;
    // A print or downloads button stays on only if the matching global feature is enabled.
    if (ui.ShowPrintButton.GetValueOrDefault())
      ui.ShowPrintButton = new bool?(this.m_Browsers.GarmeVanSettings.Printing.Enabled);
    if (ui.ShowDownloadsButton.GetValueOrDefault())
      ui.ShowDownloadsButton = new bool?(this.m_Browsers.GarmeVanSettings.Downloads.Enabled);
    // Only an explicit false for the tab bar turns off the hide-tab-bar button. An unset value
    // leaves it alone.
    if (!ui.ShowTabBar.GetValueOrDefault() && ui.ShowTabBar.HasValue)
      ui.ShowHideTabBarButton = new bool?(false);
    if (!ui.ShowToolBar.GetValueOrDefault())
      return;
    // A requested toolbar stays only if it would show something. For example, ShowToolBar true
    // with no custom buttons and every listed button flag false or unset becomes false.
    ui.ShowToolBar = new bool?(CollectionChecks.HasItemsArray<ExecuteActionConfig>(ui.CustomButtons)
      || ui.ShowAdminDialogButton.GetValueOrDefault()
      || ui.ShowBackButton.GetValueOrDefault()
      || ui.ShowCloseWindowButton.GetValueOrDefault()
      || ui.ShowAddress.GetValueOrDefault()
      || ui.ShowDownloadsButton.GetValueOrDefault()
      || ui.ShowForwardButton.GetValueOrDefault()
      || ui.ShowHideTabBarButton.GetValueOrDefault()
      || ui.ShowHomeButton.GetValueOrDefault()
      || ui.ShowLanguagesButton.GetValueOrDefault()
      || ui.ShowLogoutButton.GetValueOrDefault()
      || ui.ShowNewWindowButton.GetValueOrDefault()
      || ui.ShowPrintButton.GetValueOrDefault()
      || ui.ShowZoomButton.GetValueOrDefault()
      || ui.ShowShutdownButton.GetValueOrDefault()
      || ui.ShowSearchButton.GetValueOrDefault()
      || ui.ShowRestartButton.GetValueOrDefault()
      || ui.ShowReloadButton.GetValueOrDefault()
      || ui.ShowStopButton.GetValueOrDefault()
      || ui.ShowVirtualKeyboardToggleButton.GetValueOrDefault()
      || ui.ShowToggleFullscreenButton.GetValueOrDefault()
      || ui.ShowWindowsLogoutButton.GetValueOrDefault()
      || ui.ShowWindowsRestart.GetValueOrDefault()
      || ui.ShowWindowsShutdown.GetValueOrDefault());
  }

  public event BrowserPropertyChangedEventHandler<bool> IsFullscreenChanged
  {
    add
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsFullscreenChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsFullscreenChangedEvent, updated, expected);
      }
      while (current != expected);
    }
    remove
    {
      BrowserPropertyChangedEventHandler<bool> current = this.m_IsFullscreenChangedEvent;
      BrowserPropertyChangedEventHandler<bool> expected;
      do
      {
        expected = current;
        BrowserPropertyChangedEventHandler<bool> updated = (BrowserPropertyChangedEventHandler<bool>) Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange<BrowserPropertyChangedEventHandler<bool>>(ref this.m_IsFullscreenChangedEvent, updated, expected);
      }
      while (current != expected);
    }
  }

  /// <summary>
  /// Fullscreen means fullscreen settings are present. The setter passes null, so entering that way
  /// uses default settings.
  /// </summary>
  public bool IsFullscreen
  {
    get
    {
      lock (this.m_SyncLock)
      {
        return this.m_FullscreenSettings != null;
      }
    }
    set
    {
      this.SetFullscreen(value, (BrowserFullscreenSettings) null);
    }
  }

  public BrowserFullscreenSettings FullscreenSettings
  {
    get
    {
      lock (this.m_SyncLock)
        return this.m_FullscreenSettings;
    }
  }

  /// <summary>
  /// Uses the work area of the display that the display service picks for the requested bounds.
  /// </summary>
  private Rectangle GetFullscreenBounds()
  {
    lock (this.m_SyncLock)
      return this.m_Displays.FindDisplayNearNordeTrafBounds(this.m_Bounds).WorkAreaBounds;
  }

  /// <summary>
  /// Does nothing if the state is unchanged. Entering stores the settings and shows the exit
  /// control synchronously on the UI dispatcher. Leaving clears them and queues the view's close
  /// asynchronously. Both paths then raise IsFullscreenChanged and ActualBoundsChanged while the
  /// lock is held.
  /// </summary>
  public void SetFullscreen(bool fullscreen, BrowserFullscreenSettings settings)
  {
    lock (this.m_SyncLock)
    {
      if (this.IsFullscreen == fullscreen)
        return;
      if (fullscreen)
      {
        this.m_FullscreenSettings = settings ?? new BrowserFullscreenSettings();
        this.ShowFullscreenExitControl();
      }
      else
      {
        this.m_FullscreenSettings = (BrowserFullscreenSettings) null;
        System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(this.CloseFullscreenExitView));
      }
      BrowserPropertyChangedEventHandler<bool> changedEvent = this.m_IsFullscreenChangedEvent;
      if (changedEvent != null)
        changedEvent(this, this.IsFullscreen);
      BrowserPropertyChangedEventHandler<Rectangle> propertyChangedEventHandler = this.m_ActualBoundsChangedEvent;
      if (propertyChangedEventHandler == null)
        return;
      propertyChangedEventHandler(this, this.ActualBounds);
    }
  }

  /// <summary>
  /// The exit control is attached to the browser's own window for a UI browser, or to the active
  /// tab's window otherwise. It is skipped when exit control is not requested or no window is
  /// available. Destruction of that window takes the browser out of fullscreen.
  /// </summary>
  private void ShowFullscreenExitControl()
  {
    KioskBrowser.FullscreenHost host = new KioskBrowser.FullscreenHost();
    host.owner = this;
    if (!this.m_FullscreenSettings.ShowExitControl)
      return;
    host.window = this.HasUI ? this.Window : this.ActiveTab.Window;
    if (host.window == null)
      return;
    ((IRPCLifeTimeAwareInstance) host.window).Destroyed += new InstanceDestroyedEventHandler(this.OnFullscreenWindowDestroyed);
    System.Windows.Application.Current.Dispatcher.Invoke(new Action(host.ShowExitView));
  }

  private void OnFullscreenWindowDestroyed(object sender)
  {
    this.IsFullscreen = false;
  }

  /// <summary>
  /// Uses the configured start size in pixels, or else 75% of the work-area width with a floor of
  /// 1024. For example, 1920 gives 1440 and 1280 gives 1024.
  /// </summary>
  private int GetDefaultWidth()
  {
    if (this.m_Settings.StartSize != null)
      return (int) this.m_Settings.StartSize.ToPixels(false).X;
    return (int) Math.Max(1024.0, this.m_Browsers.AreaService.WorkArea.Bounds.Width * 0.75);
  }

  /// <summary>
  /// For example, a work-area height of 1040 gives 780, and 900 gives the floor of 768.
  /// </summary>
  private int GetDefaultHeight()
  {
    if (this.m_Settings.StartSize != null)
      return (int) this.m_Settings.StartSize.ToPixels(false).Y;
    return (int) Math.Max(768.0, this.m_Browsers.AreaService.WorkArea.Bounds.Height * 0.75);
  }

  /// <summary>
  /// Centres the window in the work area and cascades it by 3% of the primary monitor's height for
  /// each non-embedded UI browser, cycling every five. With left 0, width 1920, window 1440,
  /// monitor height 1080 and two browsers, the offset is 64.8 (truncated to 64), so X = 0 + 960 -
  /// 720 + 64 = 304.
  /// </summary>
  private int GetDefaultX()
  {
    if (this.m_Settings.StartPosition != null)
      return (int) this.m_Settings.StartPosition.ToPixels(false).X;
    int count = this.m_Browsers.UiBrowsers.Count<IBrowser>(a => !a.IsEmbedded);
    Rectangle bounds = this.m_Browsers.AreaService.WorkArea.Bounds;
    Rectangle rectangle = this.m_Browsers.AreaService.PrimaryMonitor.Bounds;
    float offset = count % 5 * rectangle.Height * 0.03f;
    return bounds.Left + bounds.Width / 2 - this.m_Settings.Width.Value / 2 + (int) offset;
  }

  /// <summary>
  /// This uses the same cascade offset as X. With top 0, height 1040, window 780 and offset 64, Y =
  /// 0 + 520 - 390 + 64 = 194.
  /// </summary>
  private int GetDefaultY()
  {
    if (this.m_Settings.StartPosition != null)
      return (int) this.m_Settings.StartPosition.ToPixels(false).Y;
    int count = this.m_Browsers.UiBrowsers.Count<IBrowser>(a => !a.IsEmbedded);
    Rectangle bounds = this.m_Browsers.AreaService.WorkArea.Bounds;
    Rectangle rectangle = this.m_Browsers.AreaService.PrimaryMonitor.Bounds;
    float offset = count % 5 * rectangle.Height * 0.03f;
    return bounds.Top + bounds.Height / 2 - this.m_Settings.Height.Value / 2 + (int) offset;
  }

  /// <summary>
  /// Runs on the UI dispatcher and tolerates a view that was never shown.
  /// </summary>
  private void CloseFullscreenExitView()
  {
    ((System.Windows.Window) this.m_FullscreenExitView)?.Close();
    this.m_FullscreenExitView = (FullScreenExitView) null;
  }

  /// <summary>
  /// Carries the target window and owning browser into the dispatcher callback, and supplies that
  /// window to the container when the exit view is built.
  /// </summary>
  private sealed class FullscreenHost
  {
    public IWindow window;
    public KioskBrowser owner;

    internal void ShowExitView()
    {
      // The window may have been destroyed before the dispatcher ran this, so no view is shown
      // then.
      if (this.window.IsDestroyed)
        return;
      // The parameter rule makes any IWindow constructor parameter of the view resolve to this
      // host's window. The container is cloned for this resolution while its cache is kept.
      FullScreenExitView fullscreenExitView = ContainerTools.New<FullScreenExitView>(this.owner.m_Container, Made.Of(parameters: Parameters.Of.Type<IWindow>(new Func<Request, IWindow>(this.ResolveWindow))), RegistrySharing.CloneButKeepCache);
      this.owner.m_FullscreenExitView = fullscreenExitView;
      ((System.Windows.Window) fullscreenExitView).Closed += new EventHandler(this.OnExitViewClosed);
      ((System.Windows.Window) this.owner.m_FullscreenExitView).Show();
    }

    internal IWindow ResolveWindow(Request request)
    {
      return this.window;
    }

    /// <summary>
    /// Closing the view leaves fullscreen and drops the Destroyed subscription. When SetFullscreen
    /// closed the view itself, the IsFullscreen assignment finds the state unchanged and returns.
    /// </summary>
    internal void OnExitViewClosed(object sender, EventArgs e)
    {
      this.owner.IsFullscreen = false;
      ((IRPCLifeTimeAwareInstance) this.window).Destroyed -= new InstanceDestroyedEventHandler(this.owner.OnFullscreenWindowDestroyed);
    }
  }

  /// <summary>
  /// One-shot waiter: whichever of ready or closed fires first settles the task and removes both
  /// handlers. The Try methods make any later signal harmless.
  /// </summary>
  private sealed class ReadyWaiter
  {
    public TaskCompletionSource<bool> tcs;
    public KioskBrowser browser;

    internal void OnIsReadyChanged(IBrowser sender, bool isReady)
    {
      this.Unsubscribe();
      this.tcs.TrySetResult(true);
    }

    internal void OnClosed(IBrowser sender)
    {
      this.Unsubscribe();
      this.tcs.TrySetException((Exception) new InvalidOperationException("Browser destroyed"));
    }

    internal void Unsubscribe()
    {
      this.browser.IsReadyChanged -= new BrowserPropertyChangedEventHandler<bool>(this.OnIsReadyChanged);
      this.browser.Closed -= new BrowserClosedEventHandler(this.OnClosed);
    }
  }

  /// <summary>
  /// Signals once the browser window reports destruction. TrySetResult tolerates a task already
  /// completed by WhenWindowClosed's recheck.
  /// </summary>
  private sealed class WindowClosedWaiter
  {
    public TaskCompletionSource<bool> windowClosedTcs;

    internal void OnWindowDestroyed(object sender)
    {
      this.windowClosedTcs.TrySetResult(true);
    }
  }
}
