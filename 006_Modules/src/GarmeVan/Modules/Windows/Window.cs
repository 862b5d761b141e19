/*
 * Wraps a native window object and exposes it through the IWindow contract, so most members
 * forward to that native window. Nearly every member first checks IsDestroyed and then returns a
 * neutral value (false, null, empty or a default rectangle) or does nothing. Native window events
 * are re-raised through the window service's dispatcher as this wrapper's own events. The owning
 * application is looked up lazily under a lock the first time it is read. An area restriction
 * rule, when set, is registered with the restrictor and removed again on Dispose. The module path
 * comes from a ModulePathResolver built from a native lookup by window handle and from
 * ResolveModulePath.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DryIoc;
using JsonRPC;
using NativeWin32;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Uwp;
using GarmeVan.Watchdog;
using GarmeVan.Windows;
using GarmeVan.Windows.ZOrder;
using NativeWindow = GarmeVan.Windows.Window;
using Vanara.PInvoke;
using Rectangle = GarmeVan.Configuration.Rectangle;

namespace GarmeVan.Modules.Windows
{
    /// <summary>
    /// IsDestroyed is overridden further down to report true when either the base lifetime object
    /// or the native window reports destruction, so every guard in this class reacts to both.
    /// </summary>
    public class Window : RPCLifeTimeAwareInstance, IWindow
    {
        private readonly IApplications applications;
        private readonly ModulePathResolver cachedModulePath;

        private readonly NativeWindow internalWindow;
        private readonly IContainer container;
        private readonly IWindowAreaRestrictor windowRestrictor;
        private readonly Windows windowService;
        /// <summary>
        /// Filled only by EnsureInitialized. It stays null if the window was already destroyed when
        /// first queried.
        /// </summary>
        private IApplication application;
        /// <summary>
        /// Filled together with application by EnsureInitialized from the same lookup result.
        /// </summary>
        private WatchdogProcessRelationship applicationRelationship;

        /// <summary>
        /// Set to true after the first EnsureInitialized call, whether or not the lookup ran, so
        /// the lookup is attempted at most once.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Mirrors the last value accepted by KeepInBackground. The actual z-order change is
        /// applied separately on the thread pool.
        /// </summary>
        private bool keepInBackground = false;
        private string tag;
        /// <summary>
        /// The rule currently registered with windowRestrictor for this window, or null.
        /// AreaRestriction keeps this field and the restrictor in step.
        /// </summary>
        private WindowAreaRestrictionRule windowAreaRestrictionRule;
        /// <summary>
        /// Resolved from the container on the first read of Display and reused after that.
        /// </summary>
        private IDisplays displays;
        private bool allowWorkAreaChanges = true;

        /// <summary>
        /// The lighter constructor sets only the native window and the module path resolver. The
        /// container, services and restrictor stay null, and no native events are subscribed, so
        /// this instance never raises its events. ResolveModulePath returns null because the
        /// container is null.
        /// </summary>
        public Window(NativeWindow internalWindow)
        {
            this.internalWindow = internalWindow;
            this.cachedModulePath = new(
                (out int errorCode) => NativeMethods.GetProcessPathFromWindowHandle(internalWindow.Hwnd, out errorCode),
                () => ResolveModulePath());
        }

        /// <summary>
        /// Subscribes to the seven native window events that Dispose later unsubscribes. Each
        /// handler forwards through windowService, so the windows service must be supplied for
        /// events to be delivered.
        /// </summary>
        public Window(IContainer container, IApplications applications, IWindowAreaRestrictor windowRestrictor, Windows windows, NativeWindow internalWindow)
        {
            this.cachedModulePath = new(
                (out int errorCode) => NativeMethods.GetProcessPathFromWindowHandle(internalWindow.Hwnd, out errorCode),
                () => ResolveModulePath());
            this.container = container;
            this.windowService = windows;
            this.applications = applications;
            this.windowRestrictor = windowRestrictor;
            this.internalWindow = internalWindow;

            internalWindow.Activated += ActivatedCallback;

            internalWindow.Deactivated += DeactivatedCallback;

            internalWindow.Hidden += HiddenCallback;

            internalWindow.IsTaskbarWindowChanged += IsTaskbarWindowChangedCallback;

            internalWindow.MovedOrResized += MovedOrResizedCallback;

            internalWindow.Showed += ShowedCallback;

            internalWindow.TitleChanged += TitleChangedCallback;
        }

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowActivatedEventHandler Activated;

        /// <inheritdoc/>
        public event WindowApplicationChangedEventHandler ApplicationChanged;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowDeactivatedEventHandler Deactivated;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowHiddenEventHandler Hidden;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowMovedOrResizedEventHandler MovedOrResized;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowShowedEventHandler Showed;

        /// <inheritdoc/>
        public event WindowTagChangedEventHandler TagChanged;

        /// <inheritdoc/>
        public event GarmeVan.Modules.Contracts.Windows.WindowTitleChangedEventHandler TitleChanged;

        /// <summary>
        /// Locks on the instance so that concurrent readers of Application and
        /// RelationshipToApplication run the process-id lookup only once. If the window is already
        /// destroyed, the instance is marked initialized without a lookup, and both values stay
        /// null for good.
        /// </summary>
        private void EnsureInitialized()
        {
            lock (this)
            {
                if (isInitialized)
                {
                    return;
                }

                if (!IsDestroyed)
                {
                    // The application and the process's relationship to it come from a single call
                    // keyed by the window's main process id, so the two values are always
                    // consistent with each other.
                    var applicationAndRelationship = applications.GetApplicationAndRelationshipByProcessId(MainProcessId);
                    application = applicationAndRelationship.Application;
                    applicationRelationship = applicationAndRelationship.ProcessRelationship;
                }

                isInitialized = true;
            }
        }

        /// <inheritdoc/>
        public WatchdogProcessRelationship RelationshipToApplication
        {
            get
            {
                EnsureInitialized();
                return applicationRelationship;
            }
        }

        /// <inheritdoc/>
        public IApplication Application
        {
            get
            {
                EnsureInitialized();
                return application;
            }
        }

        /// <inheritdoc/>
        public WindowAreaRestrictionConfig AreaRestriction
        {
            // Returns the config held by the registered rule, or null when no rule is set.
            get => windowAreaRestrictionRule?.AreaRestrictionConfig;
            set
            {
                // A destroyed window may still have its restriction cleared with null, which
                // Dispose relies on. Only a new non-null restriction is refused.
                if (IsDestroyed && value is not null)
                {
                    return;
                }

                // The previous rule is removed before any new one is added, so at most one rule
                // per wrapper is registered with the restrictor at a time.
                if (windowAreaRestrictionRule is not null)
                {
                    windowRestrictor.RemoveRule(windowAreaRestrictionRule);
                }

                windowAreaRestrictionRule = null;

                if (value is null)
                {
                    return;
                }

                // The rule gets the highest possible priority and a filter on this window's
                // handle, so it targets only this window.
                var newWindowAreaRestrictionRule = new WindowAreaRestrictionRule()
                {
                    AreaRestrictionConfig = value,
                    Priority = int.MaxValue,
                    Filter = new WindowFilter() { Handle = Handle }
                };

                windowAreaRestrictionRule = newWindowAreaRestrictionRule;
                windowRestrictor.AddRule(newWindowAreaRestrictionRule);
            }
        }

        /// <inheritdoc/>
        public bool BelongsGarmeVan => !string.IsNullOrEmpty(ModulePath) && Path.GetFileName(ModulePath).StartsWith("GarmeVan");

        /// <inheritdoc/>
        public IWindow[] Children
        {
            get
            {
                // Native children are mapped to their IWindow wrappers by the windows service. A
                // destroyed window yields an empty array rather than null.
                return IsDestroyed ? Array.Empty<IWindow>() : windowService.ToWrappedWindows(internalWindow.Children);
            }
        }

        /// <inheritdoc/>
        public IWindow[] OwnedWindows
        {
            get
            {
                return IsDestroyed ? Array.Empty<IWindow>() : windowService.ToWrappedWindows(internalWindow.OwnedWindows);
            }
        }

        /// <inheritdoc/>
        public string Class => internalWindow.Class;

        /// <inheritdoc/>
        public bool Enabled
        {
            // Reads false for a destroyed window, and writes to a destroyed window are dropped.
            get => IsDestroyed ? false : internalWindow.Enabled;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.Enabled = value;
            }
        }

        /// <inheritdoc/>
        public long Handle => internalWindow.Handle;

        /// <summary>
        /// Resolves the path to the module (executable) of the window's process.
        /// </summary>
        internal Task<string> ResolveModulePathAsync()
        {
            // Delegates to the shared resolver, so the async and sync paths (ModulePath) use the
            // same cached result source.
            return this.cachedModulePath.ResolveAsync();
        }

        /// <summary>
        /// Returns null when there is no container (lighter constructor) or the window is gone.
        /// Otherwise it asks the service-process helper for the module path of the main process.
        /// </summary>
        private string ResolveModulePath()
        {
            if (container is null || IsDestroyed)
            {
                return null;
            }

            // IfUnresolved.ReturnDefault makes a missing registration produce null instead of a
            // DryIoc exception, and that null is handled below.
            var garmevanServiceProcesses = container.Resolve<IGarmeVanServiceProcesses>(IfUnresolved.ReturnDefault);

            if (garmevanServiceProcesses is not null)
            {
                return ServiceProcessHelper.GetInstance(garmevanServiceProcesses).GetModulePath(MainProcessId);
            }

            return null;
        }

        /// <inheritdoc/>
        public HWND Hwnd => internalWindow.Hwnd;

        /// <inheritdoc/>
        public Task<string> GetIconDataURIAsync()
        {
            // Runs the icon getter on the thread pool, because it may touch process paths, files
            // and PNG encoding.
            return Task.Run(() => this.IconDataURI);
        }

        /// <inheritdoc/>
        public string IconDataURI
        {
            get
            {
                if (IsDestroyed)
                {
                    return null;
                }

                // For UWP windows, the process path of the UWP handle is reduced to its directory,
                // which is treated as the package location. The logo extractor is then asked for a
                // size-32 logo. This branch returns whatever the extractor gives, a file path or
                // null, not a data URI. Only a null process path falls through to icon extraction.
                if (internalWindow.IsUwpWindow && internalWindow.UwpWindowHandle != IntPtr.Zero)
                {
                    string path = NativeMethods.GetProcessPathFromWindowHandle(internalWindow.UwpWindowHandle);

                    if (path is not null)
                    {
                        path = Path.GetDirectoryName(path);
                        return UwpLogoExtractor.GetLogoFilePathFromPackageLocation(path, 32, false);
                    }
                }

                // The using declaration disposes the extracted image when the getter returns.
                using var image = ExtractWindowIcon();

                if (image is null)
                {
                    return null;
                }

                // The icon is encoded as PNG into memory and returned as a base64 data URI string,
                // prefixed with the image/png media type.
                using var ms = new MemoryStream();
                image.Save(ms, ImageFormat.Png);
                var base64 = Convert.ToBase64String(ms.ToArray());
                return "data:image/png;base64," + base64;
            }
        }

        /// <inheritdoc/>
        public bool IsActivated => IsDestroyed ? false : internalWindow.IsActivated;

        /// <inheritdoc/>
        public void SetForcedActivationState(bool isActivated)
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.SetForcedActivationState(isActivated);
        }

        /// <inheritdoc/>
        public override bool IsDestroyed => base.IsDestroyed ? true : internalWindow.IsDestroyed;

        /// <inheritdoc/>
        public bool IsMaximized
        {
            get => IsDestroyed ? false : internalWindow.IsMaximized;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.IsMaximized = value;
            }
        }

        /// <inheritdoc/>
        public bool IsMinimized
        {
            get => IsDestroyed ? false : internalWindow.IsMinimized;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.IsMinimized = value;
            }
        }

        /// <inheritdoc/>
        public bool IsTaskbarWindow
        {
            get => IsDestroyed ? false : internalWindow.IsTaskbarWindow;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.IsTaskbarWindow = value;
            }
        }

        /// <inheritdoc/>
        public bool IsTopMost
        {
            get => IsDestroyed ? false : internalWindow.IsTopMost;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.IsTopMost = value;
            }
        }

        /// <inheritdoc/>
        public bool IsVisible
        {
            get => IsDestroyed ? false : internalWindow.IsVisible;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.IsVisible = value;
            }
        }

        /// <inheritdoc/>
        public bool KeepInBackground
        {
            // The setter ignores destroyed windows and unchanged values. Turning it on installs a
            // rule that parents the window to HWND_BOTTOM. Turning it off clears the z-order rule
            // completely, which also discards any rule set through SetZOrderRule or
            // SetZOrderPreference.
            get => keepInBackground;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                if (keepInBackground == value)
                {
                    return;
                }

                keepInBackground = value;

                if (keepInBackground)
                {
                    // Applied on the thread pool, so the rule may not be in place yet when the
                    // setter returns.
                    Task.Run(() => SetZOrderRule(new ZOrderRule() { ParentWindowHwnd = HWND.HWND_BOTTOM }));
                }
                else
                {
                    Task.Run(() => SetZOrderRule(null));
                }
            }
        }

        /// <inheritdoc/>
        public Process MainProcess => internalWindow.MainProcess;

        /// <inheritdoc/>
        public uint MainProcessId => internalWindow.MainProcessId;

        /// <inheritdoc/>
        public uint MainThreadId => internalWindow.MainThreadId;

        /// <inheritdoc/>
        public string ModulePath => cachedModulePath.GetModulePath();

        /// <inheritdoc/>
        public bool IsPopup => internalWindow.IsPopup;

        /// <inheritdoc/>
        public bool IsChild => internalWindow.IsChild;

        /// <inheritdoc/>
        public bool IsOverlapped => internalWindow.IsOverlapped;

        /// <inheritdoc/>
        public IWindow Owner
        {
            get => IsDestroyed ? null : windowService.GetWrappedWindow(internalWindow.Owner);
        }

        /// <inheritdoc/>
        public IWindow Parent
        {
            get => IsDestroyed ? null : windowService.GetWrappedWindow(internalWindow.Parent);
        }

        /// <inheritdoc/>
        public Rectangle Rectangle
        {
            // A destroyed window reports the default System.Drawing rectangle (all zero),
            // converted to the configuration Rectangle type.
            get => (Rectangle)(IsDestroyed ? default(System.Drawing.Rectangle) : internalWindow.Rectangle);
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                internalWindow.Rectangle = (System.Drawing.Rectangle)value;
            }
        }

        /// <inheritdoc/>
        public void SetPosition(int x, int y)
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.SetPosition(x, y);
        }

        /// <inheritdoc/>
        public void SetSize(int width, int height)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Keeps the current origin and replaces only the size. For example, bounds (100, 50,
            // 800, 600) with SetSize(1024, 768) becomes (100, 50, 1024, 768).
            var bounds = internalWindow.Rectangle;
            internalWindow.Rectangle = new System.Drawing.Rectangle(bounds.X, bounds.Y, width, height);
        }

        /// <inheritdoc/>
        public Rectangle ClientRectangle => (Rectangle)(IsDestroyed ? default(System.Drawing.Rectangle) : internalWindow.ClientRectangle);

        /// <inheritdoc/>
        public IWindow Root
        {
            get => IsDestroyed ? null : windowService.GetWrappedWindow(internalWindow.Root);
        }

        /// <inheritdoc/>
        public string Tag
        {
            // The tag lives only in this wrapper. TagChanged fires only when the value actually
            // changes and the window is not destroyed.
            get => tag;
            set
            {
                if (IsDestroyed)
                {
                    return;
                }

                if (tag == value)
                {
                    return;
                }

                tag = value;

                TagChanged?.Invoke(this, tag);
            }
        }

        /// <inheritdoc/>
        public string Title => IsDestroyed ? string.Empty : internalWindow.Title;

        /// <inheritdoc/>
        public string CommandLine => IsDestroyed ? string.Empty : internalWindow.CommandLine;

        /// <inheritdoc/>
        public IDisplay Display
        {
            get
            {
                if (IsDestroyed)
                {
                    return null;
                }

                if (displays is null)
                {
                    // Resolved with the default DryIoc behaviour, so a missing IDisplays
                    // registration throws here rather than returning null.
                    displays = container.Resolve<IDisplays>();
                }

                // The display is chosen from the window's current outer rectangle as read through
                // the Rectangle property.
                return displays.FindDisplayNearNordeTrafBounds(Rectangle);
            }
        }

        /// <inheritdoc/>
        public IWindow GetCapturedWindow()
        {
            // GetGUIThreadInfo requires cbSize to be set to the structure size before the call.
            // The query targets the window's main thread, and hwndCapture is the window holding
            // mouse capture on that thread.
            var guiThreadInfo = new User32.GUITHREADINFO();
            guiThreadInfo.cbSize = (uint)Marshal.SizeOf(typeof(User32.GUITHREADINFO));

            // On failure, the last Win32 error is turned into an exception. The null return is
            // reached only if ThrowIfFailed does not throw for that error value.
            if (!User32.GetGUIThreadInfo(MainThreadId, ref guiThreadInfo))
            {
                Kernel32.GetLastError().ThrowIfFailed();
                return null;
            }

            // A zero or unknown capture handle is passed to FindByHandle as is, so the result
            // depends on that lookup.
            return windowService.FindByHandle(guiThreadInfo.hwndCapture);
        }

        /// <inheritdoc/>
        public void Invalidate()
        {
            // A null rectangle invalidates the whole client area, and true asks for the background
            // to be erased. The boolean result is discarded.
            bool _ = User32.InvalidateRect(internalWindow.Hwnd, null, true);
        }

        /// <inheritdoc/>
        public ZOrderRule GetZOrderRule()
        {
            return IsDestroyed ? null : internalWindow.ZOrderRule;
        }

        /// <inheritdoc/>
        public void SetZOrderRule(ZOrderRule rule)
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.ZOrderRule = rule;
        }

        /// <inheritdoc/>
        public void SetZOrderPreference(ZOrderPreference preference, int priority = 0)
        {
            // The default enum value clears the rule (null). Bottom maps to HWND_BOTTOM, and any
            // other value maps to HWND_TOP. For example, Bottom with priority 5 yields a rule with
            // ParentWindowHwnd HWND_BOTTOM and Priority 5.
            ZOrderRule zOrderRule = preference == default(ZOrderPreference) ? null :
                            new ZOrderRule()
                            {
                                ParentWindowHwnd = preference == ZOrderPreference.Bottom ? HWND.HWND_BOTTOM : HWND.HWND_TOP,
                                Priority = priority
                            };
            SetZOrderRule(zOrderRule);
        }

        /// <inheritdoc/>
        public bool IsMatchingFilter(WindowFilter filter)
        {
            // Uses the shared ChildWindowEnumerator instance for filters that need to inspect
            // child windows.
            return IsDestroyed ? false : filter.IsMatching(this, ChildWindowEnumerator.Instance);
        }

        /// <inheritdoc/>
        public IWindow[] FindChildren(WindowFilter filter)
        {
            if (IsDestroyed)
            {
                return Array.Empty<IWindow>();
            }

            // Searches one level only: direct children plus owned windows, each tested against the
            // filter. Grandchildren are not visited here.
            return Children.Concat(OwnedWindows).Where(a => a.IsMatchingFilter(filter)).ToArray();
        }

        /// <inheritdoc/>
        public void Activate()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.Activate();
        }

        /// <inheritdoc/>
        public void BringToTop()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.BringToTop();
        }

        /// <inheritdoc/>
        public void SetForegroundWindow()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.SetForegroundWindow();
        }

        /// <inheritdoc/>
        public void Close(bool useSysCommand)
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.Close(useSysCommand);
        }

        /// <inheritdoc/>
        public void CloseWithCommand(int commandId)
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.CloseWithCommand(commandId);
        }

        /// <inheritdoc/>
        public void Flash()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.Flash();
        }

        /// <inheritdoc/>
        public void MakeOwnedWindow(long ownerHandle)
        {
            if (IsDestroyed)
            {
                return;
            }

            try
            {
                // GWLP_HWNDPARENT on a top-level window sets its owner. Any exception is
                // swallowed, so callers get no failure signal.
                User32.SetWindowLong(Hwnd, User32.WindowLongFlags.GWLP_HWNDPARENT, new IntPtr(ownerHandle));
            }
            catch
            {
            }
        }

        /// <inheritdoc/>
        public void Restore()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.Restore();
        }

        /// <inheritdoc/>
        public void SetProperty(string name, nint value, bool isWide)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Name, value and the wide flag are packed into a WindowProperty for the native
            // window.
            internalWindow.SetProperty(new WindowProperty(name, value, isWide));
        }

        /// <inheritdoc/>
        public void RemoveProperty(string name, bool isWide)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Removal builds a WindowProperty with the same name and wide flag and a zero value.
            internalWindow.RemoveProperty(new WindowProperty(name, IntPtr.Zero, isWide));
        }

        /// <inheritdoc/>
        public WindowProperty[] Properties => IsDestroyed ? Array.Empty<WindowProperty>() : internalWindow.Properties;

        /// <inheritdoc/>
        public void SwitchToWindow()
        {
            if (IsDestroyed)
            {
                return;
            }

            internalWindow.SwitchToWindow();
        }

        /// <inheritdoc/>
        public bool AllowWorkAreaChanges
        {
            // A plain flag that defaults to true. It is not guarded by IsDestroyed and is not read
            // anywhere in this class.
            get => allowWorkAreaChanges;
            set => allowWorkAreaChanges = value;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The title is quoted only when present. Handle 1234, title Editor and class Notepad
            // give 1234 "Editor" (Notepad). With tag main, the output is 1234 "Editor" (main,
            // Notepad). An empty title leaves two spaces after the handle.
            var titleString = string.IsNullOrEmpty(Title) ? "" : "\"" + Title + "\"";

            if (string.IsNullOrEmpty(Tag))
            {
                return String.Format("{0} {1} ({2})", Handle, titleString, Class);
            }
            return String.Format("{0} {1} ({2}, {3})", Handle, titleString, Tag, Class);
        }

        private Image ExtractWindowIcon()
        {
            return internalWindow.ExtractWindowIcon();
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The handlers are unsubscribed first so that no more events are forwarded. Clearing
            // AreaRestriction then removes any registered rule, which works even for a destroyed
            // window because the setter lets null through.
            internalWindow.Activated -= ActivatedCallback;
            internalWindow.Deactivated -= DeactivatedCallback;
            internalWindow.Hidden -= HiddenCallback;
            internalWindow.IsTaskbarWindowChanged -= IsTaskbarWindowChangedCallback;
            internalWindow.MovedOrResized -= MovedOrResizedCallback;
            internalWindow.Showed -= ShowedCallback;
            internalWindow.TitleChanged -= TitleChangedCallback;
            this.AreaRestriction = null;
            base.Dispose();
        }

        private void ActivatedCallback(NativeWindow nativeWindow)
        {
            // Native events are marshalled through the windows service's dispatcher for this
            // window. The event name is passed along with the raise method.
            windowService.InvokeOnWindowDispatcher(this, RaiseActivated, nameof(Activated));
        }

        private void DeactivatedCallback(NativeWindow nativeWindow)
        {
            windowService.InvokeOnWindowDispatcher(this, RaiseDeactivated, nameof(Deactivated));
        }

        private void HiddenCallback(NativeWindow nativeWindow)
        {
            windowService.InvokeOnWindowDispatcher(this, RaiseHidden, nameof(Hidden));
        }

        private void IsTaskbarWindowChangedCallback(NativeWindow nativeWindow, bool isTaskbarWindow)
        {
            // The new taskbar state is captured in the closure, so subscribers receive the value
            // reported by the native event.
            windowService.InvokeOnWindowDispatcher(
                this,
                () => IsTaskbarWindowChanged?.Invoke(this, isTaskbarWindow),
                nameof(IsTaskbarWindowChanged));
        }

        private void MovedOrResizedCallback(NativeWindow nativeWindow)
        {
            windowService.InvokeOnWindowDispatcher(this, RaiseMovedOrResized, nameof(MovedOrResized));
        }

        private void ShowedCallback(NativeWindow nativeWindow)
        {
            windowService.InvokeOnWindowDispatcher(this, RaiseShowed, nameof(Showed));
        }

        private void TitleChangedCallback(NativeWindow nativeWindow)
        {
            windowService.InvokeOnWindowDispatcher(this, RaiseTitleChanged, nameof(TitleChanged));
        }

        /// <summary>
        /// Each Raise method uses a null-conditional invoke, so an event with no subscribers is a
        /// no-op.
        /// </summary>
        private void RaiseActivated()
        {
            Activated?.Invoke(this);
        }

        private void RaiseDeactivated()
        {
            Deactivated?.Invoke(this);
        }

        private void RaiseHidden()
        {
            Hidden?.Invoke(this);
        }

        private void RaiseMovedOrResized()
        {
            MovedOrResized?.Invoke(this);
        }

        private void RaiseShowed()
        {
            Showed?.Invoke(this);
        }

        private void RaiseTitleChanged()
        {
            TitleChanged?.Invoke(this);
        }

        /// <inheritdoc/>
        public int FindMatchingWindowFilterIndex(WindowFilter[] filters)
        {
            // Returns the index of the first matching filter, or -1 if the window is destroyed,
            // the array is empty or nothing matches. For example, with filters [A, B, C] where B
            // and C match, the result is 1.
            if (IsDestroyed)
            {
                return -1;
            }

            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i].IsMatching(this, ChildWindowEnumerator.Instance))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <inheritdoc/>
        public ProcessIntegrityLevel ProcessIntegrityLevel => IsDestroyed ? ProcessIntegrityLevel.Untrusted : internalWindow.ProcessIntegrityLevel;

        /// <inheritdoc/>
        public Task<WindowPingResult> Ping(int timeoutInMilliseconds = 2147483647)
        {
            // Not guarded by IsDestroyed. The default timeout is int.MaxValue milliseconds, and
            // the result comes straight from the native window's Ping.
            return internalWindow.Ping(timeoutInMilliseconds);
        }
    }
}
