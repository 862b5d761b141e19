/*
 * Wraps an internal window tracker in public window objects, keeps a map from each tracked
 * internal window to its wrapper, and re-raises the tracker's notifications as public events. Each
 * event is queued on a shared background dispatcher, and the queued action is dropped once this
 * object is disposed. Z-order checks are started from a custom message seen by the view-model UI
 * dispatcher, and after show, move/resize and activation events. The shell process is asked for
 * the shell window handle and the handle below it, and both are cached. It also offers bulk
 * minimize with undo, lookup by handle or filter, and closing of owned windows by class name.
 */
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Hook;
using GarmeVan.ScreenReader;
using GarmeVan.Watchdog;
using GarmeVan.WPF;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Windows
{
    public class Windows : IWindows, IDisposable
    {
        /// <summary>
        /// The dispatchers are assigned before Init runs, because Init attaches PreMessage to the
        /// view-model dispatcher. A hook that is not operational is only logged as an error, and
        /// construction still completes.
        /// </summary>
        public Windows(Container container, ILogger logger, IApplications applications, NativeInterProcessHook nativeInterProcessHook)
        {
            _logger = logger;
            _container = container;
            _applications = applications;
            _windowDispatcher = KnownSharedDispatchers.UI(nameof(Windows));
            _viewModelDispatcher = KnownSharedDispatchers.UI(nameof(Modules.Contracts.Resources));
            _dispatcher = SharedDispatchers.GetSharedDispatcher(nameof(Windows), nameof(Windows), true);
            Init();

            if (!nativeInterProcessHook.IsOperational)
            {
                logger.Error("The DLL sending Windows Messages is not working. Using GarmeVan without it should not be done as GarmeVan relies heavily on receiving and distributing Windows messages. Messages that will not be distributed in any way reduce the stability of GarmeVan.");
            }
        }
        public void Dispose()
        {
            // Only the check-and-set of _isDestroyed is locked, so a second or concurrent Dispose
            // returns early. Actions already queued on the dispatcher read the flag and become
            // no-ops.
            lock (_syncLock)
            {
                if (_isDestroyed)
                {
                    return;
                }
                _isDestroyed = true;
            }
            // PreMessage is detached before the dispatchers are disposed, so no z-order check
            // reaches the tracker after it is disposed.
            _viewModelDispatcher.PreMessage -= PreMessage;
            _internalWindows.Dispose();
            _windowDispatcher.Dispose();
            _viewModelDispatcher.Dispose();
            _dispatcher.Dispose();
        }

        /// <summary>
        /// Every event below is raised from an action queued on _dispatcher, never directly from
        /// the tracker's callback. Created and Destroyed are still raised for a window whose
        /// IsDestroyed is set; the rest are skipped for such a window.
        /// </summary>
        public event WindowCreatedEventHandler Created;
        public event WindowActivatedEventHandler Activated;
        public event WindowDeactivatedEventHandler Deactivated;
        public event WindowDestroyedEventHandler Destroyed;
        public event WindowShowedEventHandler Showed;
        public event WindowHiddenEventHandler Hidden;
        public event WindowTitleChangedEventHandler TitleChanged;
        public event WindowMovedOrResizedEventHandler MovedOrResized;
        public event IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged;
        public event WindowApplicationChangedEventHandler ApplicationChanged;
        public event WindowTagChangedEventHandler TagChanged;

        public IWindow[] All
        {
            get
            {
                // This waits for the tracker to finish its initial window discovery before taking
                // a snapshot, so an early caller does not get a partial list.
                _internalWindows.WaitForAllWindows();
                lock (_windowsLock)
                {
                    return _windows.Values.ToArray();
                }
            }
        }

        public IWindow Current
        {
            get
            {
                return null;
            }
        }

        public IWindow Active
        {
            get {
                // This goes through All, so it also waits for discovery. It returns the first
                // wrapper flagged as activated, or null if none is.
                return All.FirstOrDefault(a => a.IsActivated);
            }
        }

        public IWindow[] AllTaskbarWindows
        {
            get
            {
                _internalWindows.WaitForAllWindows();
                lock (_windowsLock)
                {
                    return _windows.Values.Where(a => a.IsTaskbarWindow).ToArray();
                }
            }
        }

        /// <summary>
        /// The handle comes from GetShellWindowHandle, which may contact the shell on its first
        /// call. It is widened to a long, the same form that FindByHandle(long) accepts.
        /// </summary>
        public long ShellWindowHandle
        {
            get
            {
                return GetShellWindowHandle().DangerousGetHandle().ToInt64();
            }
        }

        public bool HasShell
        {
            get
            {
                // The call is made for its side effect: on a cache miss it contacts the shell and
                // sets _hasShell. Once a handle is cached, the flag keeps whatever the last lookup
                // set.
                HWND handle = GetShellWindowHandle();
                return _hasShell;
            }
        }

        public IWindow FindByHandle(long handle)
        {
            // Zero never maps to a window. Any other handle needs both a tracker entry and a
            // wrapper in _windows, or null is returned. Unlike All, this does not wait for
            // discovery.
            if (handle == 0)
            {
                return null;
            }
            GarmeVan.Windows.Window activeWindow = _internalWindows.GetWindow(handle);
            if (activeWindow == null)
            {
                return null;
            }
            if (!_windows.TryGetValue(activeWindow, out IWindow activeExternalWindow))
            {
                return null;
            }
            return activeExternalWindow;
        }

        public IWindow FindByHandle(HWND handle)
        {
            if (handle == HWND.NULL)
            {
                return null;
            }
            return FindByHandle(handle.DangerousGetHandle().ToInt64());
        }

        public IWindow[] FindByFilter(WindowFilter filter)
        {
            return All.Where((IWindow a) => a.IsMatchingFilter(filter)).ToArray();
        }

        public void MinimizeAll()
        {
            _windowDispatcher.Invoke(() =>
            {
                // Only visible, unminimized, unowned taskbar windows with a non-empty rectangle
                // and without KeepInBackground are taken. The set is stored for UndoMinimizeAll. A
                // second call without an undo replaces it, and because the first set is then
                // already minimized, undo restores only the second call's windows.
                _minimizedWindows = AllTaskbarWindows.Where(a => !a.KeepInBackground && a.IsVisible && !a.IsMinimized && !a.Rectangle.IsEmpty && a.Owner == null).ToArray();
                // Minimize all windows
                foreach (var window in _minimizedWindows)
                {
                    window.IsMinimized = true;
                }
            });
        }
        
        public void UndoMinimizeAll()
        {
            _windowDispatcher.Invoke(() =>
            {
                // Null means there is no pending minimize. The stored set is cleared afterwards,
                // so a second undo does nothing.
                if (_minimizedWindows == null)
                {
                    return;
                }
                // A window the user restored in the meantime is skipped.
                foreach (var window in _minimizedWindows.Where(a => a.IsMinimized))
                {
                    window.IsMinimized = false;
                }

                _minimizedWindows = null;
            });
        }

        public bool CloseChildWindows(long parentHandle, string className)
        {
            HWND windowHandle = new HWND(new IntPtr(parentHandle));
            List<HWND> childOrOwnedWindows = new List<HWND>();
            // EnumWindows visits top-level windows. For those, GetParent returns the owner, so
            // this also finds owned popups of the given handle.
            _ = User32.EnumWindows((HWND hwnd, IntPtr lParam) =>
            {
                // Skip windows that match the passed handle
                if (hwnd == windowHandle)
                {
                    return true;
                }
                // Skip windows that are not owned by the passed handle
                if (User32.GetParent(hwnd) != windowHandle)
                {
                    return true;
                }
                // Skip windows whose class does not match the passed class name
                if (!string.Equals(NativeWin32.NativeMethods.GetClassName(hwnd, 256), className, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                // Found one
                childOrOwnedWindows.Add(hwnd);
                return true;
            }, IntPtr.Zero);
            // WM_CLOSE is sent only after enumeration has finished, not from inside the callback.
            // SendMessage waits until each window has handled it.
            foreach (var childOrOwnedWindow in childOrOwnedWindows)
            {
                _ = User32.SendMessage(childOrOwnedWindow, User32.WindowMessage.WM_CLOSE, 0, 0);
            }
            // True means at least one matching window was found and sent WM_CLOSE. It does not
            // report whether the window actually closed.
            return childOrOwnedWindows.Any();
        }

        public bool LogZOrderChanges { get; set; }

        private void Init()
        {
            _internalWindows = new GarmeVan.Windows.Windows();
            // When the shell answers, the window it reports as next below the shell becomes the
            // bottom window. Otherwise HWND_BOTTOM is used, and then BottomHwndWillStayAtBottom is
            // false.
            _internalWindows.ZOrderHandler.BottomHwnd = GetBottomWindowHandle();
            _internalWindows.ZOrderHandler.BottomHwndWillStayAtBottom = _internalWindows.ZOrderHandler.BottomHwnd != HWND.HWND_BOTTOM;
            _internalWindows.ZOrderHandler.LogGenerated += OnZOrderLogGenerated;
            _internalWindows.Created += OnCreated;
            _internalWindows.Destroyed += OnDestroyed;
            _internalWindows.Activated += OnActivated;
            _internalWindows.Deactivated += OnDeactivated;
            _internalWindows.Hidden += OnHidden;
            // This handler is inline, unlike the others, but it follows the same rule: an
            // untracked window is ignored, and the event is queued with the destroyed-window
            // check.
            _internalWindows.IsTaskbarWindowChanged += (a, e) =>
            {
                if (_windows.TryGetValue(a, out var window))
                {
                    InvokeOnWindowDispatcher(window, () =>
                    {
                        IsTaskbarWindowChanged?.Invoke(window, e);
                    }, "Windows#OnIsTaskBarChanged");
                }
            };
            _internalWindows.MovedOrResized += OnMovedOrResized;
            _internalWindows.Showed += OnShowed;
            _internalWindows.TitleChanged += OnTitleChanged;

            // Start is called only after every tracker handler is attached.
            _internalWindows.Start();

            _viewModelDispatcher.PreMessage += PreMessage;
        }

        private bool PreMessage(ref Message message)
        {
            // Only application-defined messages at or above WM_USER are considered. Example: Msg
            // 0x0447 gives 0x0447 - 0x0400 = 0x47, so the z-order check runs with the message's
            // WParam and true is returned. Msg 0x0100 returns false at once.
            if (message.Msg < 0x0400)//WM_USER
            {
                return false;
            }
            if (message.Msg - 0x0400 != 0x47)//NHMSG_ZORDER_CHANGED
            {
                return false;
            }
            _internalWindows.PerformWindowsZOrderCheck(message.WParam);
            return true;
        }

        private void OnCreated(GarmeVan.Windows.Window internalWindow)
        {
            // The restrictor is resolved from the container on the first created window and reused
            // for all later wrappers.
            _windowRestrictor = _windowRestrictor ?? _container.Resolve<IWindowAreaRestrictor>();
            var window = new Window(_container, _applications, _windowRestrictor, this, internalWindow);
            // The wrapper is added to the map before Created is queued, so handlers that look it
            // up by handle can find it.
            _ = _windows.TryAdd(internalWindow, window);
            window.ApplicationChanged += (a, e) =>
            {
                InvokeOnWindowDispatcher(window, () =>
                {
                    ApplicationChanged?.Invoke(window, e);
                }, "Windows#OnApplicationChanged");
            };
            window.TagChanged += (a, e) =>
            {
                InvokeOnWindowDispatcher(window, () =>
                {
                    TagChanged?.Invoke(window, e);
                }, "Windows#OnTagChanged");
            };
            UseDispatcher(() =>
            {
                Created?.Invoke(window);
            }, $"{nameof(Windows)}#{nameof(OnCreated)}");
        }

        private void OnDestroyed(GarmeVan.Windows.Window internalWindow)
        {
            // Removing the entry first makes later tracker callbacks for this window find nothing
            // and return early.
            if (!_windows.TryRemove(internalWindow, out var window))
            {
                // Window is not tracked
                return;
            }
            UseDispatcher(() =>
            {
                // The wrapper is disposed before Destroyed is raised, both in the same queued
                // action.
                window.Dispose();
                Destroyed?.Invoke(window);
            }, $"{nameof(Windows)}#{nameof(OnDestroyed)}");
        }

        /// <summary>
        /// Queued asynchronously, so the tracker thread is not blocked by subscribers. The flag is
        /// checked when the action runs, not when it is queued.
        /// </summary>
        private void UseDispatcher(Action action, string reportAs)
        {
            _dispatcher.InvokeAsync(() =>
            {
                if (_isDestroyed)
                {
                    return;
                }
                action();
            }, reportAs);
        }

        /// <summary>
        /// Uses the same _dispatcher as UseDispatcher, and adds a per-window check so that events
        /// of a window destroyed before its turn are dropped.
        /// </summary>
        internal void InvokeOnWindowDispatcher(IWindow window, Action action, string reportAs)
        {
            _dispatcher.InvokeAsync(() =>
            {
                if (_isDestroyed)
                {
                    return;
                }
                if (window.IsDestroyed)
                {
                    // Most probably the window that caused the event was destroyed already
                    return;
                }
                action();
            }, reportAs);
        }

        private void OnTitleChanged(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                TitleChanged?.Invoke(window);
            }, $"{nameof(Windows)}#{nameof(OnTitleChanged)}");
        }

        private void OnShowed(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                Showed?.Invoke(window);
                // The z-order check runs after the subscribers, with this window's handle.
                _internalWindows.PerformWindowsZOrderCheck(internalWindow.Hwnd);
            }, $"{nameof(Windows)}#{nameof(OnShowed)}");
        }

        private void OnMovedOrResized(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                MovedOrResized?.Invoke(window);
                _internalWindows.PerformWindowsZOrderCheck(internalWindow.Hwnd);
            }, $"{nameof(Windows)}#{nameof(OnMovedOrResized)}");
        }

        private void OnHidden(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                Hidden?.Invoke(window);
            }, $"{nameof(Windows)}#{nameof(OnHidden)}");
        }

        private void OnDeactivated(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                Deactivated?.Invoke(window);
            }, $"{nameof(Windows)}#{nameof(OnDeactivated)}");

        }

        private void OnActivated(GarmeVan.Windows.Window internalWindow)
        {
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return;
            }
            InvokeOnWindowDispatcher(window, () =>
            {
                Activated?.Invoke(window);
                _internalWindows.PerformWindowsZOrderCheck(internalWindow.Hwnd);
            }, $"{nameof(Windows)}#{nameof(OnActivated)}");
        }

        private HWND GetShellWindowHandle()
        {
            IShell shell = null;
            // A cached non-NULL handle is returned without contacting the shell. The HWND_BOTTOM
            // fallback is non-NULL, so after one failed attempt the shell is never asked again for
            // this handle. A NULL reported by the shell leaves the cache empty, so the next call
            // asks again.
            if (_shellHandleCache != HWND.NULL)
            {
                return _shellHandleCache;
            }
            using (ShellClient client = new ShellClient(GarmeVan.Common.Module.MessageServerNames.Shell, ShellClient.ShellCommand.GetShellHandle))
            {
                // Start is given Timeout.Infinite; the fallback branch runs only when it returns
                // false.
                if (client.Start(Timeout.Infinite))
                {
                    shell = client.GetProxy<IShell>();
                    _shellHandleCache = shell.ShellWindowHandle;
                    _hasShell = true;
                }
                else
                {
                    _logger.Warn("Shell is restarting or missing.");
                    _shellHandleCache = GetDefaultBottomWindowHandle();
                    _hasShell = false;
                }

                if (_shellHandleCache == HWND.NULL)
                {
                    _logger.Warn("No shell window handle found. This means no other windows may be placed below this.");
                }
            }
            return _shellHandleCache;
        }

        private HWND GetBottomWindowHandle()
        {
            IShell shell = null;
            if (_bottomWindowHandleCache != HWND.NULL)
            {
                return _bottomWindowHandleCache;
            }
            // Same caching and fallback rules as GetShellWindowHandle, but the shell is asked for
            // the handle next to its own window. Both lookups write _hasShell.
            using (ShellClient client = new ShellClient(GarmeVan.Common.Module.MessageServerNames.Shell, ShellClient.ShellCommand.GetShellNextHandle))
            {
                if (client.Start(Timeout.Infinite))
                {
                    shell = client.GetProxy<IShell>();
                    _bottomWindowHandleCache = shell.ShellNextWindowHandle;
                    _hasShell = true;
                }
                else
                {
                    _bottomWindowHandleCache = GetDefaultBottomWindowHandle();
                    _logger.Warn("Shell is restarting or missing.");
                    _hasShell = false;
                }

                if (_bottomWindowHandleCache == HWND.NULL)
                {
                    _logger.Warn("No shell window handle found. This means no other windows may be placed below this.");
                }
            }
            return _bottomWindowHandleCache;
        }

        private HWND GetDefaultBottomWindowHandle()
        {
            return HWND.HWND_BOTTOM;
        }

        internal IWindow[] ToWrappedWindows(GarmeVan.Windows.Window[] internalWindows)
        {
            // Internal windows without a wrapper are dropped, so the result can be shorter than
            // the input. Order is kept.
            return internalWindows.Select(a => _windows.TryGetValue(a, out var window) ? window : null).Where(a => a != null).ToArray();
        }

        internal IWindow GetWrappedWindow(GarmeVan.Windows.Window internalWindow)
        {
            if (internalWindow == null)
            {
                return null;
            }
            if (!_windows.TryGetValue(internalWindow, out var window))
            {
                return null;
            }
            return window;
        }

        public IWindowWatcher CreateWatcher(WindowFilter[] filters, WindowWatcherConfig config)
        {
            // IResources is resolved from the container on each call. Each watcher gets its own
            // filters and config, plus this instance.
            return new WindowWatcher(filters, config, this, _container.Resolve<Contracts.Resources.IResources>());
        }


        /// <summary>
        /// Usually not necessary. For cases when there should be a 100% chance that ZOrderChanges will be reported directly.
        /// </summary>
        public void TriggerZOrderHandler()
        {
            // Passes IntPtr.Zero, while the event paths pass a specific window's handle.
            _internalWindows.ZOrderHandler.NotifyPossibleWindowZOrderChanged(IntPtr.Zero);
        }

        private void OnZOrderLogGenerated(Common.Contracts.Logger.LogEntry logEntry)
        {
            // The flag is read for each entry, so logging can be switched on or off while running.
            if (!LogZOrderChanges)
            {
                return;
            }
            _logger.WriteLog(logEntry);
        }

        /// <summary>
        /// Guards only the _isDestroyed transition in Dispose; the queued actions read the flag
        /// without it.
        /// </summary>
        private readonly object _syncLock = new object();
        private readonly ILogger _logger;
        private readonly IApplications _applications;
        private readonly Container _container;
        private readonly SharedWindowDispatcher _windowDispatcher;
        private readonly SharedWindowDispatcher _viewModelDispatcher;
        private readonly SharedDispatcher _dispatcher;
        /// <summary>
        /// Set by whichever shell lookup contacted the shell last.
        /// </summary>
        private bool _hasShell;
        private bool _isDestroyed;
        private GarmeVan.Windows.Windows _internalWindows;
        private HWND _bottomWindowHandleCache;
        private HWND _shellHandleCache;
        private IWindowAreaRestrictor _windowRestrictor;
        /// <summary>
        /// Maps each tracked internal window to its wrapper. Entries are added in OnCreated and
        /// removed in OnDestroyed, and every lookup by handle goes through it.
        /// </summary>
        private readonly ConcurrentDictionary<GarmeVan.Windows.Window, IWindow> _windows = new ConcurrentDictionary<GarmeVan.Windows.Window, IWindow>();
        /// <summary>
        /// Holds the windows minimized by the last MinimizeAll; null when there is nothing to undo.
        /// </summary>
        private IWindow[] _minimizedWindows;
        /// <summary>
        /// Held while All and AllTaskbarWindows take their snapshots.
        /// </summary>
        private readonly object _windowsLock = new object();
    }
}
