/*
 * Keeps a registry of UI and headless browser instances and serialises access to it with one
 * shared lock. It creates browsers from settings, tracks them until they close, and looks them up
 * by name, id, tab or window handle. All creation paths go through one core routine, which refuses
 * sessions that are ending, applies a tab-count limit to UI browsers, and normalises settings
 * through the helper service. It then wires close and fullscreen events and can open a popup tab.
 * Query properties return array snapshots so callers can iterate while browsers are added or
 * removed.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.AdBlock;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.WebFilter;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.Browsers
{
    public class Browsers : IBrowsers, IDisposable
    {
        /// <summary>
        /// The lock is static, so it is shared by every instance of this class. Monitor locks are
        /// reentrant, which is why properties that take it can call each other while it is already
        /// held.
        /// </summary>
        internal static readonly object SyncRoot = new object();
        internal readonly IEnvironment EnvironmentService;
        internal readonly ILogger LoggerService;
        internal readonly IDisplays DisplayService;
        internal readonly ISessions SessionService;
        internal readonly GarmeVanConfig GarmeVanSettings;
        internal readonly ITaskbar TaskbarService;
        internal readonly IUrlBlocker UrlBlockerService;
        internal readonly IWindows WindowService;
        internal readonly IAreas AreaService;
        internal readonly IBrowserHelper BrowserHelperService;
        internal readonly IAdBlock AdBlockService;
        private readonly IContainer _container;

        public Browsers(
            IAdBlock adBlock,
            ISessions sessions,
            IUrlBlocker urlBlocker,
            IWindows windows,
            IEnvironment environment,
            ILogger logger,
            IMessageHandler messageHandler,
            ITaskbar taskbar,
            IAreas areas,
            IContainer container,
            IBrowserHelper browserHelper,
            IDisplays displays,
            GarmeVanConfig garmeVanConfig)
        {
            AdBlockService = adBlock;
            SessionService = sessions;
            AreaService = areas;
            UrlBlockerService = urlBlocker;
            EnvironmentService = environment;
            LoggerService = logger;
            TaskbarService = taskbar;
            GarmeVanSettings = garmeVanConfig;
            WindowService = windows;
            BrowserHelperService = browserHelper;
            _container = container;
            DisplayService = displays;
        }

        private bool CanCreateTab()
        {
            lock (SyncRoot)
            {
                // Example: with a limit of 5 and three UI browsers holding 0, 2 and 2 tabs, the
                // used count is 1+2+2=5, so no further tab is allowed.
                return UsedTabCount < TabCountLimit;
            }
        }

        public event BrowserCreatedEventHandler Created;
        public event BrowserClosedEventHandler Closed;
        public event BrowserTabCreatedEventHandler TabCreated;
        public event BrowserTabClosedEventHandler TabClosed;
        public event BrowserTabLimitReachedEventHandler BrowserTabLimitReached;
        public event BrowserFullscreenModeChangedEventHandler FullscreenModeChanged;

        /// <summary>
        /// Both fullscreen checks run over the All snapshot, so they include headless browsers as
        /// well as UI ones.
        /// </summary>
        public bool IsAnyBrowserInFullscreen => All.Any(a => a.IsFullscreen);
        public bool IsAnyBrowserInFullscreenWantsToHideTaskbar => All.Any(a => a.IsFullscreen && a.FullscreenSettings.HideTaskbar);
        public IBrowser Current => null;
        private readonly List<IBrowser> _browsers = new List<IBrowser>();
        public IBrowser[] All
        {
            get
            {
                lock (SyncRoot) return _browsers.ToArray();
            }
        }

        public IBrowser Main
        {
            get
            {
                // Only UI browsers qualify. Ordering by the boolean puts non-fullscreen browsers
                // first, then browsers without conditional fullscreen rules. This assumes every UI
                // browser's Settings is a BrowserConfig, because the cast is unconditional.
                lock (SyncRoot)
                    return _browsers.Where(a => a.HasUI).OrderBy(a => a.IsFullscreen).ThenBy(a => CollectionChecks.HasItemsArray(((BrowserConfig)a.Settings).ConditionalFullscreen.Rules)).FirstOrDefault();
            }
        }

        public IBrowser LastUsed
        {
            get
            {
                // Returns null when no UI browser exists, which is how OpenUrl decides to create a
                // new one.
                lock (SyncRoot) return UiBrowsers.OrderByDescending(a => a.LastUsed).FirstOrDefault();
            }
        }

        public IBrowser Focused
        {
            get
            {
                // Unlike FocusedUiBrowser, headless browsers are also considered here. If several
                // report focus, the most recently used one wins.
                lock (SyncRoot) return _browsers.OrderByDescending(a => a.LastUsed).FirstOrDefault(a => a.IsFocused);
            }
        }

        public IBrowser FocusedUiBrowser
        {
            get
            {
                lock (SyncRoot) return _browsers.Where(a => a.HasUI).OrderByDescending(a => a.LastUsed).FirstOrDefault(a => a.IsFocused);
            }
        }

        public IBrowser[] UiBrowsers
        {
            get
            {
                lock (SyncRoot) return _browsers.Where(a => a.HasUI).ToArray();
            }
        }
        public IBrowser[] HeadlessBrowsers
        {
            get
            {
                lock (SyncRoot) return _browsers.Where(a => !a.HasUI).ToArray();
            }
        }
        public int UsedTabCount
        {
            get
            {
                // A UI browser with zero tabs still counts as one, so empty windows use up the
                // limit. Headless browsers are not counted.
                lock (SyncRoot)
                    return UiBrowsers.Sum(a => Math.Max(1, a.Tabs.Length));
            }
        }

        /// <summary>
        /// int.MaxValue leaves tab creation effectively unlimited until a caller sets a lower
        /// value.
        /// </summary>
        private int _tabCountLimit = int.MaxValue;
        public int TabCountLimit
        {
            get => _tabCountLimit;
            set => _tabCountLimit = value;
        }

        public IBrowser CreateUiBrowser(UiBrowserSettings settings, BrowserTabPopupRequest popupRequest = null, IBrowser openerBrowser = null)
        {
            // The public UI and headless paths pass openPopup true, so the new browser opens its
            // initial popup tab. The internal CreateBrowser passes false.
            lock (SyncRoot) return CreateBrowserCore(settings, popupRequest, true, openerBrowser);
        }

        public IBrowser CreateHeadlessBrowser(HeadlessBrowserSettings settings)
        {
            lock (SyncRoot) return CreateBrowserCore(settings, null, true, null);
        }

        internal IBrowser CreateBrowser(BrowserSettings settings)
        {
            lock (SyncRoot) return CreateBrowserCore(settings, null, false, null);
        }

        public ITab OpenUrl(string url, IBrowser target, UiBrowserSettings newBrowserSettings)
        {
            lock (SyncRoot)
            {
                // Without an explicit target, the most recently used UI browser receives the URL.
                target = target ?? LastUsed;
                if (target == null)
                {
                    // No UI browser exists at all, so the URL becomes the initial URL of a freshly
                    // created UI browser. The result is null if creation is refused.
                    UiBrowserSettings fixedNewBrowserSettings = BrowserHelperService.GenerateSettingsForNewBrowser(null, newBrowserSettings);
                    fixedNewBrowserSettings.InitialUrl = url;
                    return CreateUiBrowser(fixedNewBrowserSettings)?.ActiveTab;
                }

                // Once the tab limit is reached, the browser's popup preference is ignored and the
                // URL replaces the active tab's page. CanCreateTab does not raise the limit event
                // here.
                PopupHandlingAction popupHandlingAction = CanCreateTab() ? target.GetPopupHandlingAction(true) : PopupHandlingAction.NavigateInActiveTab;
                switch (popupHandlingAction)
                {
                    case PopupHandlingAction.NewTab:
                        return target.CreateTabForUrl(url);
                    case PopupHandlingAction.NewWindow:
                        // Without caller settings, the new window inherits from the target through
                        // the floating-window defaults.
                        UiBrowserSettings fixedNewBrowserSettings = newBrowserSettings == null ? CreateFloatingUiBrowserSettings(target) : BrowserHelperService.GenerateSettingsForNewBrowser(null, newBrowserSettings);
                        fixedNewBrowserSettings.InitialUrl = url;
                        return CreateUiBrowser(fixedNewBrowserSettings)?.ActiveTab;
                    default:
                        // This branch covers NavigateInActiveTab and any other action value.
                        ITab targetTab = target.ActiveTab;
                        targetTab.Navigate(url);
                        return targetTab;
                }
            }
        }

        public IBrowser[] FindByName(string name)
        {
            lock (SyncRoot) return All.Where(a => a.Name == name).ToArray();
        }

        public IBrowser FindById(string id)
        {
            lock (SyncRoot) return All.FirstOrDefault(a => a.Id == id);
        }

        public IBrowser FindByTabId(string id)
        {
            lock (SyncRoot) return All.FirstOrDefault(a => a.FindTabById(id) != null);
        }

        public IBrowser FindByWindowHandle(long hwnd)
        {
            lock (SyncRoot) return All.FirstOrDefault(a => a.WindowHandle == hwnd || a.FindTabByWindowHandle(hwnd) != null);
        }

        public ITab FindTabByName(string name)
        {
            lock (SyncRoot)
            {
                // A null or empty name yields null rather than matching unnamed tabs.
                if (string.IsNullOrEmpty(name)) return null;
                lock (SyncRoot)
                {
                    // The matching tab is looked up once to find its browser and again to return
                    // it.
                    IBrowser browser = All.FirstOrDefault(a => a.FindTabByName(name) != null);
                    return browser?.FindTabByName(name);
                }
            }
        }

        public ITab FindTabByWindowHandle(long hwnd)
        {
            lock (SyncRoot)
            {
                // This works on a snapshot and returns the first browser in list order that owns
                // the handle.
                IBrowser[] browsers = All;
                int i = 0;

                ITab tab;

                while (i < browsers.Length)
                {
                    tab = browsers[i].FindTabByWindowHandle(hwnd);
                    if (tab != null) return tab;
                    i++;
                }

                return null;
            }
        }

        public UiBrowserSettings CreateFloatingUiBrowserSettings(IBrowser openerBrowser, PopupFeatures popupFeatures = null)
        {
            bool openerIsHeadless = openerBrowser.Settings is HeadlessBrowserSettings;
            // The default config is used only when no explicit new-window config is set and the
            // flag is exactly true, since the flag is nullable.
            bool useDefaultConfigForNewWindows = ((BrowserConfig)openerBrowser.Settings).BrowserConfigForNewWindows == null && ((BrowserConfig)openerBrowser.Settings).UseDefaultBrowserConfigForNewWindows == true;
            UiBrowserSettings result = BrowserHelperService.GenerateSettingsForNewBrowser<UiBrowserSettings>(openerBrowser, null);
            // Clearing the position, size and parent gives a free-standing visible window. A null
            // limit flag with a null parent means ShouldDestroyUiBrowserCreation will check the
            // tab limit.
            result.CheckTabCountLimitsOnCreation = null;
            result.Visible = true;
            result.HideNonClientArea = false;
            result.X = null;
            result.Y = null;
            result.Width = null;
            result.Height = null;
            result.ParentWindowHandle = null;
            // Windows opened by a headless browser get no toolbar, progress bar or tab bar unless
            // default config applies.
            if (openerIsHeadless && !useDefaultConfigForNewWindows)
            {
                result.Ui.ShowToolBar = false;
                result.Ui.ShowProgressBar = false;
                result.Ui.ShowTabBar = false;
            }

            // Without popup features, the window keeps the cleared geometry.
            if (popupFeatures == null) return result;
            if (popupFeatures.Width != null)
            {
                // Widths below 230 are raised to 230, e.g. a requested 100 becomes 230. The
                // clamped value is also written back into popupFeatures.
                popupFeatures.Width = popupFeatures.Width < 230 ? 230 : popupFeatures.Width;
                result.Width = popupFeatures.Width;
            }

            if (popupFeatures.Height != null)
            {
                // Heights below 200 are raised to 200 in the same way.
                popupFeatures.Height = popupFeatures.Height < 200 ? 200 : popupFeatures.Height;
                result.Height = popupFeatures.Height;
            }

            if (popupFeatures.X != null) result.X = popupFeatures.X;
            if (popupFeatures.Y != null) result.Y = popupFeatures.Y;
            // A requested toolbar setting is honoured only where the headless rule above did not
            // hide the chrome.
            if (popupFeatures.Toolbar != null && (!openerIsHeadless || useDefaultConfigForNewWindows))
                result.Ui.ShowToolBar = popupFeatures.Toolbar;
            return result;
        }

        public void Dispose()
        {
            lock (SyncRoot)
            {
                // A snapshot is required because each browser's Closed handler removes it from
                // _browsers during the loop.
                IBrowser[] browsers = All;
                foreach (IBrowser browser in browsers) browser.Close();
            }
        }

        private IBrowser CreateBrowserCore(BrowserSettings settings, BrowserTabPopupRequest popupRequest, bool openPopup, IBrowser openerBrowser)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            // An unknown session name yields no session and is allowed. A session that is ending
            // throws instead of returning null.
            if (CheckShouldDestroyCreation(settings.Session)) throw SessionLogoutPendingException.FromSession(settings.Session);
            if (settings is UiBrowserSettings uiBrowserSettings)
            {
                // Hitting the tab limit returns null rather than throwing, and
                // CheckTabLimitReached has already raised BrowserTabLimitReached.
                if (ShouldDestroyUiBrowserCreation(uiBrowserSettings))
                    return null;
                // Settings are replaced by the helper's normalised copy before the browser is
                // built.
                settings = BrowserHelperService.GenerateSettingsForNewBrowser(null, uiBrowserSettings);
            }
            else if (settings is HeadlessBrowserSettings headlessBrowserSettings)
            {
                settings = BrowserHelperService.GenerateSettingsForNewBrowser(null, headlessBrowserSettings);
            }
            else
            {
                throw new ArgumentException(@"Type is not supported", nameof(settings));
            }

            KioskBrowser result = new KioskBrowser(this, settings, _container);
            if (openerBrowser is KioskBrowser openerKioskBrowser)
            {
                // A new browser inherits its opener's private label when the opener is a
                // KioskBrowser.
                result.SetPrivateLabel(openerKioskBrowser.GetPrivateLabel());
            }

            result.Closed += (browser) =>
            {
                LoggerService.Verbose($@"Browser {browser.Id} closed.");
                // Closed subscribers run before removal, so they still see the browser in All. The
                // fullscreen event fires after removal.
                Closed?.Invoke(browser);
                lock (SyncRoot)
                    _browsers.Remove(browser);
                FullscreenModeChanged?.Invoke();
            };
            result.IsFullscreenChanged += (browser, isFullscreen) => FullscreenModeChanged?.Invoke();
            // The list is mutated without taking the lock here, because every caller of this
            // method already holds SyncRoot.
            _browsers.Add(result);
            LoggerService.Verbose($@"Browser {result.Id} created.");
            Created?.Invoke(result, settings is UiBrowserSettings);
            // openPopup is false only on the internal CreateBrowser path, where no popup tab is
            // opened.
            if (openPopup) result.OpenPopupTab(popupRequest, false);
            return result;
        }

        private bool CheckShouldDestroyCreation(string sessionName)
        {
            ISession session = SessionService.GetSessionByName(sessionName);
            return session != null && session.IsEnding;
        }

        internal bool CheckTabLimitReached()
        {
            lock (SyncRoot)
            {
                // Returns false silently when under the limit. Otherwise it reports the current
                // count and limit to subscribers and returns true.
                if (CanCreateTab()) return false;
                BrowserTabLimitReached?.Invoke(UsedTabCount, TabCountLimit);
                return true;
            }
        }

        private bool ShouldDestroyUiBrowserCreation(UiBrowserSettings settings)
        {
            bool? checkTabCountLimits = settings.CheckTabCountLimitsOnCreation;
            // An explicit flag decides. When it is null, only browsers without a parent window are
            // checked, e.g. a null flag with a parent handle set skips the limit check entirely.
            return (checkTabCountLimits ?? settings.ParentWindowHandle == null) && CheckTabLimitReached();
        }

        internal void OnTabCreated(ITab tab)
        {
            LoggerService.Verbose($@"Tab {tab.Id} created.");
            // Tab lifecycle notifications from browsers are logged and forwarded to this class's
            // subscribers.
            TabCreated?.Invoke(tab);
        }

        internal void OnTabClosed(ITab tab)
        {
            LoggerService.Verbose($@"Tab {tab.Id} closed.");
            TabClosed?.Invoke(tab);
        }
    }
}
