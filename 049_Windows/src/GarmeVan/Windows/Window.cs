/*
 * Wraps one native window handle and exposes its live state (title, class, styles, geometry,
 * visibility, enabled state, window properties) and its actions (move, resize, show, minimize,
 * close, activate) through Win32 calls made via Vanara and a NativeMethods helper. Related windows
 * such as parent, owner, children and the focused window are turned back into Window objects
 * through the owning Windows collection, looked up by numeric handle. Module path, command line,
 * process id, thread id and integrity level are fetched on first use and cached under
 * _refreshLock. RefreshCache decides from styles, visibility, cloaking, ownership and UWP state
 * whether the window belongs on a taskbar, and raises IsTaskbarWindowChanged when that answer
 * flips. It runs at construction, from Refresh, before Showed and Hidden are raised, and during a
 * background UWP lookup that retries on delays. Subscriptions use lock-free compare-exchange
 * accessors, and the internal Raise methods invoke them.
 */
using Newtonsoft.Json;
using GarmeVan.Common.Processes;
using GarmeVan.Uwp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;
using NativeWin32;
using GarmeVan.Common.Module;
using GarmeVan.Windows.ZOrder;

namespace GarmeVan.Windows
{
    /// <summary>
    /// Each instance is bound to one handle for its whole life: _hwnd, _handle and _class are fixed
    /// in the constructor, and every other value is either queried from the OS on each access or
    /// cached in the fields below.
    /// </summary>
    public class Window
    {
        // Protect cross thread access to variables
        private readonly object _refreshLock = new();
        /// <summary>
        /// Serializes SetForegroundWindow calls made through this instance only; Activate and
        /// SwitchToWindow reach SetForegroundWindowForce on pool threads without taking it.
        /// </summary>
        private readonly object _setForegroundWindowLock = new();

        // Backing fields
        private string _cacheTitle;
        /// <summary>
        /// Collection used to map handles back to Window objects and to reach ZOrderHandler;
        /// Children, OwnedWindows, Parent, Owner, Root, FocusedWindow and the ZOrderRule setter
        /// dereference it, so they need an instance built with a non-null collection.
        /// </summary>
        private readonly Windows _windows;

        /// <summary>
        /// Null means not fetched yet; a failed lookup is stored as an empty string, so it is not
        /// retried.
        /// </summary>
        private string _commandLine;
        /// <summary>
        /// Activation state is pushed in from outside through Refresh or SetForcedActivationState
        /// and is never read back from the OS; IsActivated just returns it.
        /// </summary>
        private bool _forcedActivatedState;

        // Cached property values
        private bool _isFullyProcessed;

        /// <summary>
        /// True while a RefreshIsUwpWindow attempt or one of its delayed retries is pending, so
        /// Refresh does not start a second lookup chain.
        /// </summary>
        private bool _isUwpCheckInProgress;
        /// <summary>
        /// Result of the taskbar heuristic in RefreshCache, or the value forced through the
        /// IsTaskbarWindow setter.
        /// </summary>
        private bool _isTaskbarWindow;

        /// <summary>
        /// True when a Windows collection was supplied; IsDestroyed then reports only the stored
        /// flag instead of polling IsWindow.
        /// </summary>
        private readonly bool _isSet;
        /// <summary>
        /// Filled on the first successful lookup; while the lookup returns null it is retried on
        /// every read.
        /// </summary>
        private string _modulePath;

        /// <summary>
        /// Process found behind an ApplicationFrameWindow by FindUwpProcessHelper; RefreshCache
        /// treats null as a pending UWP window, and the IsDestroyed setter disposes it.
        /// </summary>
        private Process _uwpProcess;
        /// <summary>
        /// Taken from the shared ProcessCache and cleared, not disposed, on destruction, because
        /// that cache has its own dispose action.
        /// </summary>
        private Process _mainProcess;
        /// <summary>
        /// Set before the native lookup, so process and thread ids are fetched at most once even if
        /// the call yields zero.
        /// </summary>
        private bool _isProcessFound;
        private uint _mainProcessId;
        private uint _mainThreadId;
        /// <summary>
        /// Null until the first read of ProcessIntegrityLevel, which then stores either the
        /// computed level or Unknown.
        /// </summary>
        private ProcessIntegrityLevel? processIntegrityLevel = null;

        // UWP

        private readonly Vanara.PInvoke.HWND _hwnd;
        /// <summary>
        /// Numeric form of the handle, used as the key for _windows.GetWindow and printed by
        /// ToString.
        /// </summary>
        private readonly long _handle;
        /// <summary>
        /// Read once in the constructor; RefreshIsUwpWindow and RefreshCache compare it against
        /// "ApplicationFrameWindow".
        /// </summary>
        private readonly string _class;
        /// <summary>
        /// Set by RefreshIsUwpWindow as soon as the class matches, before any process is found.
        /// </summary>
        private bool _isUwpWindow;
        /// <summary>
        /// Zero until FindUwpProcessHelper reports an inner handle; while it stays zero, further
        /// RefreshIsUwpWindow calls keep searching.
        /// </summary>
        private Vanara.PInvoke.HWND _uwpWindowHandle;


        // Event handlers
        private WindowActivatedEventHandler _windowActivatedEventHandler;

        /// <summary>
        /// Each backing delegate is replaced atomically by its event accessors below and read once
        /// by the matching Raise method, so a handler added during a raise is not called until the
        /// next one.
        /// </summary>
        private WindowDeactivatedEventHandler _windowDeactivatedEventHandler;
        private WindowDestroyedEventHandler _windowDestroyedEventHandler;
        private WindowShowedEventHandler _windowShowedEventHandler;
        private WindowHiddenEventHandler _windowHiddenEventHandler;
        private WindowTitleChangedEventHandler _windowTitleChangedEventHandler;
        private WindowMovedOrResizedEventHandler _windowMovedOrResizedEventHandler;
        private IsTaskbarWindowChangedEventHandler isTaskbarWindowChangedEventHandler;
        /// <summary>
        /// Null unless CheckIsChromiumPopup or a caller assigns a rule through the ZOrderRule
        /// property.
        /// </summary>
        private ZOrderRule _zorderRule = null;

        /// <summary>
        /// Order matters here: the destroyed flag and class name must be set before RefreshCache
        /// runs, and CheckIsChromiumPopup runs last, so the z-order handler receives a fully
        /// initialised window. No handler can be attached yet, so an IsTaskbarWindowChanged raised
        /// by the first RefreshCache reaches nobody and only sets state.
        /// </summary>
        public Window(Windows windows, Vanara.PInvoke.HWND handle)
        {
            _windows = windows;
            _isSet = _windows != null;
            _hwnd = handle;
            // A handle that is already invalid starts as destroyed, so a collection-backed
            // instance reports it without polling.
            _isDestroyed = !Vanara.PInvoke.User32.IsWindow(handle);
            _handle = handle.DangerousGetHandle().ToInt64();
            _class = NativeMethods.GetClassName(Hwnd);

            RefreshCache();
            CheckIsChromiumPopup();
        }

        /// <summary>
        /// Static cache shared by every Window: its loader snapshots all processes into a
        /// dictionary keyed by process id, it is given a one-second lifetime, its check keeps only
        /// processes that have not exited, and its disposal action disposes each dropped Process.
        /// </summary>
        private static readonly GarmeVan.Common.Module.TimedCache<Process, uint> ProcessCache = new(
            () => Process.GetProcesses().ToDictionary((Process p) => (uint)p.Id),
            TimeSpan.FromSeconds(1),
            (process) => !ProcessEx.CheckHasExited(process, true),
            (process) => process.Dispose()
        );

        /// <summary>
        /// Windows recognised by WindowZOrder.IsChromiumPopup get a rule pinning them under
        /// HWND_TOP with the largest possible priority; all other windows keep a null rule.
        /// </summary>
        private void CheckIsChromiumPopup()
        {
            if (!WindowZOrder.IsChromiumPopup(this))
            {
                return;
            }

            // Assigned through the property rather than the field so _windows.ZOrderHandler is
            // told about the rule.
            ZOrderRule = new ZOrderRule
            {
                ParentWindowHwnd = Vanara.PInvoke.HWND.HWND_TOP,
                Priority = int.MaxValue,
            };
        }

        public Vanara.PInvoke.HWND Hwnd => _hwnd;

        public long Handle => _handle;

        public bool IsActivated => _forcedActivatedState;

        /// <summary>
        /// The comparison and the write happen under the lock, and a repeated value returns early,
        /// so two calls with true raise Activated once. The event is raised after the lock is
        /// released, so handlers can read locked properties without blocking other threads on this
        /// lock.
        /// </summary>
        public void SetForcedActivationState(bool isActivated)
        {
            lock (_refreshLock)
            {
                if (_forcedActivatedState == isActivated)
                {
                    return;
                }

                _forcedActivatedState = isActivated;
            }

            if (_forcedActivatedState)
            {
                RaiseActivated();
            }
            else
            {
                RaiseDeactivated();
            }
        }

        /// <summary>
        /// The lock makes concurrent first reads perform a single lookup; a null result is not
        /// cached, so the native lookup repeats on later reads until it succeeds.
        /// </summary>
        public string ModulePath
        {
            get
            {
                lock (_refreshLock)
                {
                    if (_modulePath == null)
                    {
                        _modulePath = NativeMethods.GetProcessPathFromWindowHandle(Hwnd);
                    }
                }

                return _modulePath;
            }
        }

        /// <summary>
        /// Resolves MainProcess inside the lock, which can itself trigger the process-id lookup on
        /// first use.
        /// </summary>
        public string CommandLine
        {
            get
            {
                lock (_refreshLock)
                {
                    if (_commandLine != null)
                    {
                        return _commandLine;
                    }

                    _commandLine = ProcessEx.GetCommandLine(MainProcess) ?? string.Empty;
                    return _commandLine;
                }
            }
        }

        public string Class => _class;

        /// <summary>
        /// Shared buffer for both title reads; its lock also serializes them, and its capacity
        /// matches the 256 character limit passed to InternalGetWindowText.
        /// </summary>
        private readonly StringBuilder _titleStringBuilder = new StringBuilder(256);

        /// <summary>
        /// After this runs, Title returns the stored text until the next call here; nothing in this
        /// class clears it, so callers refresh it when the title changes.
        /// </summary>
        internal void RefreshTitleCache()
        {
            lock (_titleStringBuilder)
            {
                User32.InternalGetWindowText(Hwnd, _titleStringBuilder, 256);
                _cacheTitle = _titleStringBuilder.ToString();
            }
        }

        public string Title
        {
            get
            {
                lock (_titleStringBuilder)
                {
                    // Before the first RefreshTitleCache, every read queries the window live and
                    // stores nothing.
                    if (_cacheTitle == null)
                    {
                        User32.InternalGetWindowText(Hwnd, _titleStringBuilder, 256);
                        return _titleStringBuilder.ToString();
                    }

                    return _cacheTitle;
                }
            }
        }

        /// <summary>
        /// The setter shows without activating or hides, and because it is asynchronous it returns
        /// without waiting for the window's thread.
        /// </summary>
        public bool IsVisible
        {
            get => Vanara.PInvoke.User32.IsWindowVisible(Hwnd);
            set => Vanara.PInvoke.User32.ShowWindowAsync(Hwnd, value ? Vanara.PInvoke.ShowWindowCommand.SW_SHOWNOACTIVATE : Vanara.PInvoke.ShowWindowCommand.SW_HIDE);
        }

        /// <summary>
        /// Asks DWM for the cloaked attribute; any failing HRESULT counts as not cloaked, and any
        /// non-zero cloak reason counts as cloaked.
        /// </summary>
        public bool IsCloaked
        {
            get
            {
                if (Vanara.PInvoke.DwmApi.DwmGetWindowAttribute(Hwnd, Vanara.PInvoke.DwmApi.DWMWINDOWATTRIBUTE.DWMWA_CLOAKED, out uint isCloaked) == 0)
                {
                    return isCloaked != 0;
                }

                return false;
            }
        }

        /// <summary>
        /// The setter is a no-op when the window is already in the requested state; clearing it
        /// calls Restore.
        /// </summary>
        public bool IsMinimized
        {
            get => Vanara.PInvoke.User32.IsIconic(Hwnd);
            set
            {
                if (value == IsMinimized)
                {
                    return;
                }

                if (value)
                {
                    // Minimizing both posts SC_MINIMIZE and asks for a minimize that does not
                    // activate; both calls return without waiting for the target thread.
                    Vanara.PInvoke.User32.PostMessage(Hwnd, (uint)Vanara.PInvoke.User32.WindowMessage.WM_SYSCOMMAND, new IntPtr((long)Vanara.PInvoke.User32.SysCommand.SC_MINIMIZE), IntPtr.Zero);
                    Vanara.PInvoke.User32.ShowWindowAsync(Hwnd, Vanara.PInvoke.ShowWindowCommand.SW_SHOWMINNOACTIVE);
                }
                else
                {
                    Restore();
                }
            }
        }

        public bool IsMaximized
        {
            // Setting true only posts SC_MAXIMIZE, so IsMaximized may still read false right after
            // the assignment.
            get => Vanara.PInvoke.User32.IsZoomed(Hwnd);
            set
            {
                if (value == IsMaximized)
                {
                    return;
                }

                if (value)
                {
                    Vanara.PInvoke.User32.PostMessage(Hwnd, (uint)Vanara.PInvoke.User32.WindowMessage.WM_SYSCOMMAND, new IntPtr((long)Vanara.PInvoke.User32.SysCommand.SC_MAXIMIZE), IntPtr.Zero);
                }
                else
                {
                    Restore();
                }
            }
        }

        public int Style => Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_STYLE);

        public int ExStyle => Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE);

        public bool IsTopMost
        {
            // Tests only the WS_EX_TOPMOST bit of the current extended style.
            get => (Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE) & (int)Vanara.PInvoke.User32.WindowStylesEx.WS_EX_TOPMOST) == (int)Vanara.PInvoke.User32.WindowStylesEx.WS_EX_TOPMOST;
            set
            {
                // Keeps position, size and activation untouched and only moves the window into or
                // out of the topmost band; any exception is swallowed.
                try
                {
                    _ = Vanara.PInvoke.User32.SetWindowPos(Hwnd, value ? Vanara.PInvoke.HWND.HWND_TOPMOST : Vanara.PInvoke.HWND.HWND_NOTOPMOST, 0, 0, 0, 0, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOSIZE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same change as the IsTopMost setter but without SWP_ASYNCWINDOWPOS, so the call waits
        /// for the window's thread; there is no getter.
        /// </summary>
        public bool IsTopMostSync
        {
            set => _ = Vanara.PInvoke.User32.SetWindowPos(Hwnd, value ? Vanara.PInvoke.HWND.HWND_TOPMOST : Vanara.PInvoke.HWND.HWND_NOTOPMOST, 0, 0, 0, 0, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOSIZE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE);
        }

        public bool IsPopup
        {
            get
            {
                var flags = (Vanara.PInvoke.User32.WindowStyles)Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_STYLE);
                // The unchecked casts are needed because WS_POPUP sets the sign bit of the 32-bit
                // style value.
                return ((int)flags & unchecked((int)Vanara.PInvoke.User32.WindowStyles.WS_POPUP)) == unchecked((int)Vanara.PInvoke.User32.WindowStyles.WS_POPUP);
            }
        }

        public bool IsOverlapped
        {
            get
            {
                var flags = (Vanara.PInvoke.User32.WindowStyles)Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_STYLE);
                // True only when neither WS_CHILD nor WS_POPUP is set, so a popup without a parent
                // still reads false here.
                return ((int)flags & (int)Vanara.PInvoke.User32.WindowStyles.WS_CHILD) != (int)Vanara.PInvoke.User32.WindowStyles.WS_CHILD
                    && ((int)flags & unchecked((int)Vanara.PInvoke.User32.WindowStyles.WS_POPUP)) != unchecked((int)Vanara.PInvoke.User32.WindowStyles.WS_POPUP);
            }
        }

        public bool IsChild
        {
            get
            {
                var flags = (Vanara.PInvoke.User32.WindowStyles)Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_STYLE);
                return ((int)flags & (int)Vanara.PInvoke.User32.WindowStyles.WS_CHILD) == (int)Vanara.PInvoke.User32.WindowStyles.WS_CHILD;
            }
        }

        /// <summary>
        /// A top-level window gets its screen rectangle; a child gets its top-left converted to the
        /// parent's client coordinates with the same size. Example: a window at screen
        /// (300,200)-(500,350) whose parent's client origin is at screen (100,50) yields
        /// (200,150,200,150).
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                Vanara.PInvoke.User32.GetWindowRect(Hwnd, out var windowRect);
                if (ParentHwnd == IntPtr.Zero)
                {
                    return (Rectangle)windowRect;
                }

                var point = new Vanara.PInvoke.POINT(windowRect.left, windowRect.top);
                _ = Vanara.PInvoke.User32.ScreenToClient(ParentHwnd, ref point);
                return new Rectangle(point.X, point.Y, windowRect.right - windowRect.left, windowRect.bottom - windowRect.top);
            }
            // Passes the rectangle straight to SetWindowPos, which for child windows also means
            // parent-client coordinates, so a value read from the getter can be written back
            // unchanged; z-order and activation are left alone and the call is asynchronous.
            set => _ = Vanara.PInvoke.User32.SetWindowPos(Hwnd, Vanara.PInvoke.HWND.NULL, value.Left, value.Top, value.Width, value.Height, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOOWNERZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE);
        }

        public Rectangle ClientRectangle
        {
            get
            {
                // GetClientRect reports left and top as zero, so the result is the screen position
                // of the client origin plus the client size. Example: an 800x600 client area whose
                // origin maps to screen (110,140) gives (110,140,800,600).
                var clientRect = new Vanara.PInvoke.RECT();
                _ = Vanara.PInvoke.User32.GetClientRect(Hwnd, ref clientRect);
                var posOnScreen = clientRect.Location;
                _ = Vanara.PInvoke.User32.ClientToScreen(Hwnd, ref posOnScreen);
                return new Rectangle(clientRect.left + posOnScreen.X, clientRect.top + posOnScreen.Y, clientRect.right - clientRect.left, clientRect.bottom - clientRect.top);
            }
        }

        public Window[] Children
        {
            get
            {
                var childWindows = new List<Window>();
                // EnumChildWindows walks every descendant, so the GetParent test keeps only direct
                // children; a grandchild's parent is a child, so it is skipped.
                _ = Vanara.PInvoke.User32.EnumChildWindows(Hwnd, (hwnd, lParam) =>
                {
                    if (Vanara.PInvoke.User32.GetParent(hwnd) == this.Hwnd)
                    {
                        childWindows.Add(_windows.GetWindow(hwnd.DangerousGetHandle().ToInt64()));
                    }

                    return true;
                }, IntPtr.Zero);
                return childWindows.ToArray();
            }
        }

        public Window[] OwnedWindows
        {
            get
            {
                var ownedWindows = new List<Window>();
                // Enumerates every top-level window on the desktop and keeps those whose owner is
                // this window, so cost grows with the number of top-level windows.
                _ = Vanara.PInvoke.User32.EnumWindows((hwnd, lParam) =>
                {
                    if (Vanara.PInvoke.User32.GetWindow(hwnd, Vanara.PInvoke.User32.GetWindowCmd.GW_OWNER) == this.Hwnd)
                    {
                        ownedWindows.Add(_windows.GetWindow(hwnd.DangerousGetHandle().ToInt64()));
                    }

                    return true;
                }, IntPtr.Zero);
                return ownedWindows.ToArray();
            }
        }

        public Window Parent
        {
            get
            {
                var parentHwnd = ParentHwnd;
                // Returns null when GetParent yields no window, otherwise the collection's object
                // for that handle.
                return parentHwnd == Vanara.PInvoke.HWND.NULL ? null : _windows.GetWindow(parentHwnd.DangerousGetHandle().ToInt64());
            }
        }

        public Window Owner
        {
            get
            {
                var ownerHwnd = OwnerHwnd;
                return ownerHwnd == Vanara.PInvoke.HWND.NULL ? null : _windows.GetWindow(ownerHwnd.DangerousGetHandle().ToInt64());
            }
        }

        public Window Root
        {
            get
            {
                var rootWindow = RootHwnd;
                // RootHwnd returns this window's own handle when it has no parent, so the
                // collection lookup normally runs with that handle.
                return rootWindow == Vanara.PInvoke.HWND.NULL ? this : _windows.GetWindow(rootWindow.DangerousGetHandle().ToInt64());
            }
        }

        public Vanara.PInvoke.HWND ParentHwnd => Vanara.PInvoke.User32.GetParent(Hwnd);

        public Vanara.PInvoke.HWND OwnerHwnd => Vanara.PInvoke.User32.GetWindow(Hwnd, Vanara.PInvoke.User32.GetWindowCmd.GW_OWNER);

        /// <summary>
        /// Climbs GetParent until it returns null; GetParent can also return the owner of a
        /// top-level popup, so the climb may follow ownership as well as parent links.
        /// </summary>
        public Vanara.PInvoke.HWND RootHwnd
        {
            get
            {
                Vanara.PInvoke.HWND rootWindow = Hwnd;
                while (true)
                {
                    // If parent is non-null then it is not the root
                    Vanara.PInvoke.HWND tempRoot = Vanara.PInvoke.User32.GetParent(rootWindow);
                    if (tempRoot == Vanara.PInvoke.HWND.NULL)
                    {
                        break;
                    }

                    rootWindow = tempRoot;
                }

                return rootWindow;
            }
        }

        public bool Enabled
        {
            get => Vanara.PInvoke.User32.IsWindowEnabled(Hwnd);
            set => _ = Vanara.PInvoke.User32.EnableWindow(Hwnd, value);
        }

        private bool _isDestroyed = false;
        /// <summary>
        /// With a collection, only the stored flag is reported. Without one, a stored true wins;
        /// otherwise an invalid handle is marked through the setter, which raises Destroyed, and a
        /// live handle reads false.
        /// </summary>
        public bool IsDestroyed
        {
            get
            {
                lock (_refreshLock)
                {
                    if (_isSet)
                    {
                        return _isDestroyed;
                    }

                    // Are we marked as destroyed
                    if (_isDestroyed)
                    {
                        return true;
                    }

                    // Is an invalid handle
                    if (!Vanara.PInvoke.User32.IsWindow(Hwnd))
                    {
                        // Calls the setter while already holding _refreshLock; this works because
                        // C# lock is re-entrant on the same thread.
                        IsDestroyed = true;
                        return true;
                    }
                }

                // It's not an invalid handle, but it is not yet registered via an event, so we don't know if it's destroyed yet or not.
                return false;
            }

            // Once true, the flag can never return to false, and assigning false to a live window
            // does nothing. Process references are released under the lock, and Destroyed is
            // raised on a pool thread, so handlers never run while the lock is held.
            internal set
            {
                lock (_refreshLock)
                {
                    if (_isDestroyed == value || _isDestroyed)
                    {
                        return;
                    }

                    _isDestroyed = value;
                    _mainProcess = null;
                    _uwpProcess?.Dispose();
                    _uwpProcess = null;
                    _ = Task.Run(RaiseDestroyedEvent);
                }
            }
        }

        public bool IsUwpWindow
        {
            get => _isUwpWindow;
            private set => _isUwpWindow = value;
        }

        public Vanara.PInvoke.HWND UwpWindowHandle
        {
            get => _uwpWindowHandle;
            private set => _uwpWindowHandle = value;
        }

        public int ControlId => User32.GetDlgCtrlID(Hwnd);

        /// <summary>
        /// GetFocus only sees the calling thread's input queue, so the calling thread is attached
        /// to the target window's thread for the query and detached right after.
        /// </summary>
        public Window FocusedWindow
        {
            get
            {
                var currentThreadId = Kernel32.GetCurrentThreadId();
                var threadIdTargetWindow = NativeMethods.GetWindowThreadId(Hwnd);

                _ = Vanara.PInvoke.User32.AttachThreadInput(currentThreadId, threadIdTargetWindow, true);
                var focusHandle = Vanara.PInvoke.User32.GetFocus();
                _ = Vanara.PInvoke.User32.AttachThreadInput(currentThreadId, threadIdTargetWindow, false);

                return _windows.GetWindow(focusHandle.DangerousGetHandle().ToInt64());
            }
        }

        public WindowProperty[] Properties
        {
            get
            {
                var result = new List<WindowProperty>();

                // Runs the callback once for each property of the window; every branch returns 1,
                // so enumeration always continues to the end.
                _ = NativeMethods.EnumPropsEx(Hwnd.DangerousGetHandle(), (hwnd, _propNamePtr, dataHandle, lParam) =>
                {
                    // A name pointer whose bits above the low 16 are zero is an integer atom
                    // rather than a string address, so it is skipped instead of being
                    // dereferenced.
                    if (((ulong)_propNamePtr.ToInt64() >> 16) == 0)
                    {
                        return 1;
                    }

                    var propName = Marshal.PtrToStringAnsi(_propNamePtr);
                    if (propName == null)
                    {
                        return 1;
                    }

                    // A name that reads as empty ANSI text is re-read as UTF-16 and flagged wide,
                    // so SetProperty and RemoveProperty later use the W variant for it.
                    var isWide = propName.Length == 0;
                    if (isWide)
                    {
                        propName = Marshal.PtrToStringUni(_propNamePtr);
                    }

                    result.Add(new WindowProperty(propName, dataHandle, isWide));
                    return 1;
                }, IntPtr.Zero);

                return result.ToArray();
            }
        }

        /// <summary>
        /// Uses the same A or W variant the property was read with, so the name keeps the encoding
        /// it was read in.
        /// </summary>
        public void SetProperty(WindowProperty property)
        {
            if (property.IsWide)
            {
                _ = NativeMethods.SetPropW(Hwnd.DangerousGetHandle(), property.Name, property.Value);
            }
            else
            {
                _ = NativeMethods.SetPropA(Hwnd.DangerousGetHandle(), property.Name, property.Value);
            }
        }

        public void RemoveProperty(WindowProperty property)
        {
            if (property.IsWide)
            {
                _ = NativeMethods.RemovePropW(Hwnd.DangerousGetHandle(), property.Name);
            }
            else
            {
                _ = NativeMethods.RemovePropA(Hwnd.DangerousGetHandle(), property.Name);
            }
        }

        // Window events
        public event WindowActivatedEventHandler Activated
        {
            // Reads the current delegate, builds the combined list, and retries if another thread
            // replaced the field in the meantime; every event below uses the same loop, so
            // subscriptions are thread-safe without taking a lock.
            add
            {
                WindowActivatedEventHandler localWindowCreatedEventHandler;
                WindowActivatedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowActivatedEventHandler;
                    valueToAdd = (WindowActivatedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowActivatedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            // Delegate.Remove returns the list unchanged when the handler is absent, so removing
            // an unknown handler is harmless; when a handler was added twice, only its last
            // occurrence is removed.
            remove
            {
                WindowActivatedEventHandler localWindowCreatedEventHandler;
                WindowActivatedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowActivatedEventHandler;
                    valueToRemove = (WindowActivatedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowActivatedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
        }

        /// <summary>
        /// Raised only by SetForcedActivationState(false); Refresh changes the state silently.
        /// </summary>
        public event WindowDeactivatedEventHandler Deactivated
        {
            add
            {
                WindowDeactivatedEventHandler localWindowCreatedEventHandler;
                WindowDeactivatedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowDeactivatedEventHandler;
                    valueToAdd = (WindowDeactivatedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowDeactivatedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            remove
            {
                WindowDeactivatedEventHandler localWindowCreatedEventHandler;
                WindowDeactivatedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowDeactivatedEventHandler;
                    valueToRemove = (WindowDeactivatedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowDeactivatedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
        }

        /// <summary>
        /// Raised on a pool thread by the IsDestroyed setter, at most once per instance because the
        /// flag cannot be cleared.
        /// </summary>
        public event WindowDestroyedEventHandler Destroyed
        {
            add
            {
                WindowDestroyedEventHandler localWindowCreatedEventHandler;
                WindowDestroyedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowDestroyedEventHandler;
                    valueToAdd = (WindowDestroyedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowDestroyedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);
            }
            remove
            {
                WindowDestroyedEventHandler localWindowCreatedEventHandler;
                WindowDestroyedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowDestroyedEventHandler;
                    valueToRemove = (WindowDestroyedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowDestroyedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);
            }
        }

        /// <summary>
        /// RaiseShowed refreshes the taskbar state first, so handlers see the updated
        /// IsTaskbarWindow.
        /// </summary>
        public event WindowShowedEventHandler Showed
        {
            add
            {
                WindowShowedEventHandler localWindowCreatedEventHandler;
                WindowShowedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowShowedEventHandler;
                    valueToAdd = (WindowShowedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowShowedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            remove
            {
                WindowShowedEventHandler localWindowCreatedEventHandler;
                WindowShowedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowShowedEventHandler;
                    valueToRemove = (WindowShowedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowShowedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
        }

        /// <summary>
        /// Like Showed, preceded by a taskbar-state refresh.
        /// </summary>
        public event WindowHiddenEventHandler Hidden
        {
            add
            {
                WindowHiddenEventHandler localWindowCreatedEventHandler;
                WindowHiddenEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowHiddenEventHandler;
                    valueToAdd = (WindowHiddenEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowHiddenEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);
            }
            remove
            {
                WindowHiddenEventHandler localWindowCreatedEventHandler;
                WindowHiddenEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowHiddenEventHandler;
                    valueToRemove = (WindowHiddenEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowHiddenEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);
            }
        }

        /// <summary>
        /// RaiseTitleChanged does not refresh the cached title itself; RefreshTitleCache must be
        /// called for Title to change.
        /// </summary>
        public event WindowTitleChangedEventHandler TitleChanged
        {
            add
            {
                WindowTitleChangedEventHandler localWindowCreatedEventHandler;
                WindowTitleChangedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowTitleChangedEventHandler;
                    valueToAdd = (WindowTitleChangedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowTitleChangedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            remove
            {
                WindowTitleChangedEventHandler localWindowCreatedEventHandler;
                WindowTitleChangedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowTitleChangedEventHandler;
                    valueToRemove = (WindowTitleChangedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowTitleChangedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
        }
        /// <summary>
        /// Raised without any cached state being updated, since geometry is always read live.
        /// </summary>
        public event WindowMovedOrResizedEventHandler MovedOrResized
        {
            add
            {
                WindowMovedOrResizedEventHandler localWindowCreatedEventHandler;
                WindowMovedOrResizedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = _windowMovedOrResizedEventHandler;
                    valueToAdd = (WindowMovedOrResizedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowMovedOrResizedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            remove
            {
                WindowMovedOrResizedEventHandler localWindowCreatedEventHandler;
                WindowMovedOrResizedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = _windowMovedOrResizedEventHandler;
                    valueToRemove = (WindowMovedOrResizedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref _windowMovedOrResizedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);
            }
        }
        /// <summary>
        /// Raised by RefreshCache only when the computed value flips, and by the IsTaskbarWindow
        /// setter on every assignment.
        /// </summary>
        public event IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged
        {
            add
            {
                IsTaskbarWindowChangedEventHandler localWindowCreatedEventHandler;
                IsTaskbarWindowChangedEventHandler valueToAdd;
                do
                {
                    localWindowCreatedEventHandler = isTaskbarWindowChangedEventHandler;
                    valueToAdd = (IsTaskbarWindowChangedEventHandler)Delegate.Combine(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref isTaskbarWindowChangedEventHandler, valueToAdd, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
            remove
            {
                IsTaskbarWindowChangedEventHandler localWindowCreatedEventHandler;
                IsTaskbarWindowChangedEventHandler valueToRemove;
                do
                {
                    localWindowCreatedEventHandler = isTaskbarWindowChangedEventHandler;
                    valueToRemove = (IsTaskbarWindowChangedEventHandler)Delegate.Remove(localWindowCreatedEventHandler, value);
                } while (Interlocked.CompareExchange(ref isTaskbarWindowChangedEventHandler, valueToRemove, localWindowCreatedEventHandler) != localWindowCreatedEventHandler);

            }
        }

        /// <summary>
        /// Updates activation without raising Activated or Deactivated, unlike
        /// SetForcedActivationState. It starts a background UWP lookup unless one is pending, then
        /// recomputes taskbar state; that recompute is skipped once IsTaskbarWindow has been set
        /// explicitly.
        /// </summary>
        public void Refresh(bool isActivated)
        {
            lock (_refreshLock)
            {
                _forcedActivatedState = isActivated;

                if (!_isUwpCheckInProgress)
                {
                    _ = Task.Run(() => RefreshIsUwpWindow(0));
                }

                RefreshCache();
            }
        }

        /// <summary>
        /// Only ApplicationFrameWindow windows without a found inner handle are examined; others
        /// return at once. Attempt 0 runs now, and failures retry after 1 s, 2 s and 3 s, giving at
        /// most four attempts over about six seconds. If retry 1 finds the process, the chain stops
        /// there.
        /// </summary>
        private void RefreshIsUwpWindow(int retryNumber)
        {
            if (!(Class == "ApplicationFrameWindow" && UwpWindowHandle == IntPtr.Zero))
            {
                return;
            }

            _isUwpCheckInProgress = true;
            IsUwpWindow = true;

            // The first attempt refreshes at once so the window, now flagged UWP with no process,
            // drops out of the taskbar while the search runs.
            if (retryNumber == 0)
            {
                lock (_refreshLock)
                {
                    // Update the cache (using existing values) to simulate UWP
                    RefreshCache();
                }
            }

            var foundUwpProcess = new FindUwpProcessHelper(Hwnd);
            _uwpProcess = foundUwpProcess.UwpProcess;
            UwpWindowHandle = foundUwpProcess.UwpWindowHandle;

            // Did we not manage to find it? Let's try again.
            // Delay between 1-3 seconds to reduce load
            if (_uwpProcess == null && retryNumber < 3)
            {
                // The retry runs inside _refreshLock, so its own nested locks re-enter the same
                // monitor instead of blocking.
                _ = Task.Delay((1 + retryNumber) * 1000).ContinueWith((t) =>
                {
                    lock (_refreshLock)
                    {
                        RefreshIsUwpWindow(retryNumber + 1);
                    }
                });
                return;
            }
            else
            {
                // Reached when a process was found or the third retry failed; both cases end the
                // in-progress state so a later Refresh can start a new chain.
                _isUwpCheckInProgress = false;
            }

            // Finished or aborted check
            lock (_refreshLock)
            {
                RefreshCache();
            }
        }

        /// <summary>
        /// SendMessage blocks until the target thread handles the message: SC_CLOSE goes through
        /// WM_SYSCOMMAND as if chosen from the system menu, otherwise a plain WM_CLOSE with zero
        /// parameters is sent.
        /// </summary>
        public void Close(bool useSysCommand) => User32.SendMessage(Hwnd, useSysCommand ? Vanara.PInvoke.User32.WindowMessage.WM_SYSCOMMAND : Vanara.PInvoke.User32.WindowMessage.WM_CLOSE, new IntPtr(useSysCommand ? (long)Vanara.PInvoke.User32.SysCommand.SC_CLOSE : 0), IntPtr.Zero);

        /// <summary>
        /// Sends WM_COMMAND with the id as wParam and zero lParam, the same message a menu item or
        /// accelerator produces, and waits for it to be handled.
        /// </summary>
        public void CloseWithCommand(int commandId) => User32.SendMessage(Hwnd, (uint)Vanara.PInvoke.User32.WindowMessage.WM_COMMAND, new IntPtr(commandId), IntPtr.Zero);

        /// <summary>
        /// Restores first only when the placement, IsIconic and IsZoomed all agree the window is a
        /// plain minimized one, then forces it to the foreground on a pool thread without waiting.
        /// </summary>
        public void Activate()
        {
            if (NativeMethods.GetWindowPlacement(Hwnd).showCmd == ShowWindowCommand.SW_SHOWMINIMIZED && IsMinimized && !IsMaximized)
            {
                _ = Vanara.PInvoke.User32.ShowWindowAsync(Hwnd, Vanara.PInvoke.ShowWindowCommand.SW_RESTORE);
            }

            var hwnd = Hwnd;
            _ = Task.Run(() => NativeMethods.SetForegroundWindowForce(hwnd, true));
        }

        public void Restore() => Vanara.PInvoke.User32.ShowWindowAsync(Hwnd, Vanara.PInvoke.ShowWindowCommand.SW_RESTORE);

        /// <summary>
        /// Moves the window to the top of its z-order band without activating it, changing size or
        /// position, and without waiting.
        /// </summary>
        public void BringToTop() => Vanara.PInvoke.User32.SetWindowPos(Hwnd, Vanara.PInvoke.HWND.HWND_TOP, 0, 0, 0, 0, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOSIZE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE);

        public void Flash() => _ = NativeMethods.FlashWindowEx(Hwnd);

        /// <summary>
        /// Unlike Activate, runs on the caller's thread and waits for the call to finish.
        /// </summary>
        public void SetForegroundWindow()
        {
            lock (_setForegroundWindowLock)
            {
                NativeMethods.SetForegroundWindowForce(Hwnd, true);
            }
        }

        // Window events
        internal void RaiseDeactivated() => _windowDeactivatedEventHandler?.Invoke(this);

        internal void RaiseActivated() => _windowActivatedEventHandler?.Invoke(this);

        /// <summary>
        /// The cache is refreshed before handlers run, so IsTaskbarWindow already reflects the new
        /// visibility; this runs outside _refreshLock.
        /// </summary>
        internal void RaiseShowed()
        {
            RefreshCache();
            _windowShowedEventHandler?.Invoke(this);
        }

        internal void RaiseHidden()
        {
            RefreshCache();
            _windowHiddenEventHandler?.Invoke(this);
        }

        internal void RaiseTitleChanged() => _windowTitleChangedEventHandler?.Invoke(this);

        internal void RaiseMovedOrResized() => _windowMovedOrResizedEventHandler?.Invoke(this);

        /// <summary>
        /// Private because only the IsDestroyed setter raises it, on a pool thread.
        /// </summary>
        private void RaiseDestroyedEvent() => _windowDestroyedEventHandler?.Invoke(this);

        /// <summary>
        /// Moves only; size, z-order and activation stay unchanged, and the call is asynchronous.
        /// </summary>
        public void SetPosition(int x, int y) => Vanara.PInvoke.User32.SetWindowPos(Hwnd, Vanara.PInvoke.HWND.NULL, x, y, 0, 0, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOOWNERZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOSIZE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE);

        /// <summary>
        /// Resizes only; position, z-order and activation stay unchanged.
        /// </summary>
        public void SetSize(int width, int height) => Vanara.PInvoke.User32.SetWindowPos(Hwnd, Vanara.PInvoke.HWND.NULL, 0, 0, width, height, Vanara.PInvoke.User32.SetWindowPosFlags.SWP_ASYNCWINDOWPOS | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOOWNERZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOZORDER | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOMOVE | Vanara.PInvoke.User32.SetWindowPosFlags.SWP_NOACTIVATE);

        /// <summary>
        /// The timeout is cast to uint, so the default gives 2147483647 ms and a negative value
        /// such as -1 becomes 4294967295 ms.
        /// </summary>
        public Task<WindowPingResult> Ping(int timeoutInMilliseconds = int.MaxValue)
            => Task.Run(() =>
            {
                if (IsDestroyed)
                    return WindowPingResult.WindowDestroyed;

                var result = IntPtr.Zero;
                // WM_NULL does nothing but proves the window's thread is pumping messages.
                // SMTO_NOTIMEOUTIFNOTHUNG keeps waiting past the timeout while the target is not
                // considered hung, and SMTO_ERRORONEXIT makes the call fail if the owning thread
                // exits.
                if (Vanara.PInvoke.User32.SendMessageTimeout(Hwnd, (uint)Vanara.PInvoke.User32.WindowMessage.WM_NULL, IntPtr.Zero, IntPtr.Zero, Vanara.PInvoke.User32.SMTO.SMTO_NOTIMEOUTIFNOTHUNG | Vanara.PInvoke.User32.SMTO.SMTO_ERRORONEXIT, (uint)timeoutInMilliseconds, ref result) == IntPtr.Zero)
                {
                    // Only ERROR_TIMEOUT maps to Timeout; any other failure is reported as a
                    // destroyed window.
                    if (Vanara.PInvoke.Kernel32.GetLastError() == Win32Error.ERROR_TIMEOUT)
                    {
                        return WindowPingResult.Timeout;
                    }
                    else
                    {
                        return WindowPingResult.WindowDestroyed;
                    }
                }
                else
                {
                    return WindowPingResult.Pong;
                }
            });

        /// <summary>
        /// The handle is padded to at least eight hex digits, so 0x1A2B prints as "0x00001A2B:
        /// [title] class - path"; reading ModulePath may perform the native path lookup.
        /// </summary>
        public override string ToString() => string.Format("0x{0:X8}: [{1}] {2} - {3}", Handle, Title, Class, ModulePath);

        /// <summary>
        /// Encodes the icon from ExtractWindowIcon as a PNG data URI, disposing the image
        /// afterwards; returns null when no icon could be obtained.
        /// </summary>
        public string IconDataURI
        {
            get
            {
                using var windowIcon = ExtractWindowIcon();
                if (windowIcon == null)
                {
                    return null;
                }

                using MemoryStream m = new MemoryStream();

                windowIcon.Save(m, ImageFormat.Png);
                var base64String = Convert.ToBase64String(m.ToArray());
                return "data:image/png;base64," + base64String;
            }
        }

        /// <summary>
        /// Empty when the window is not flagged UWP or no inner handle was found; otherwise it
        /// returns the executable path of the process that owns UwpWindowHandle.
        /// </summary>
        public string UwpPackageLocation
        {
            get
            {
                if (!IsUwpWindow)
                {
                    return string.Empty;
                }

                if (UwpWindowHandle == IntPtr.Zero)
                {
                    return string.Empty;
                }

                return NativeMethods.GetProcessPathFromWindowHandle(UwpWindowHandle);
            }
        }
        /// <summary>
        /// Tries sources in order: the UWP logo found under the directory of the inner window's
        /// executable, the WM_GETICON reply, the class icon, then a system icon loaded with a null
        /// module. Any exception along the way yields null.
        /// </summary>
        public Image ExtractWindowIcon()
        {
            try
            {
                if (UwpWindowHandle != IntPtr.Zero && IsUwpWindow)
                {
                    var uwpLogofilePath = UwpLogoExtractor.GetLogoFilePathFromPackageLocation(Path.GetDirectoryName(NativeMethods.GetProcessPathFromWindowHandle(UwpWindowHandle)), 32, false);
                    if (!string.IsNullOrWhiteSpace(uwpLogofilePath))
                    {
                        return Image.FromFile(uwpLogofilePath);
                    }
                }

                // If no internal icon, send WM_GETICON
                IntPtr wResult = IntPtr.Zero;

                // The return value is ignored; if the call fails or times out after 200 ms,
                // wResult stays zero and the class icon is tried next.
                Vanara.PInvoke.User32.SendMessageTimeout(Hwnd, 0x007F, new IntPtr(2), IntPtr.Zero, Vanara.PInvoke.User32.SMTO.SMTO_ABORTIFHUNG | Vanara.PInvoke.User32.SMTO.SMTO_NOTIMEOUTIFNOTHUNG | Vanara.PInvoke.User32.SMTO.SMTO_ERRORONEXIT, 200, ref wResult);
                // A reply of exactly 1 is treated as no icon, so the lookup falls through to the
                // class icon.
                if (wResult.ToInt64() == 1)
                {
                    wResult = IntPtr.Zero;
                }

                // Short-circuit evaluation stops at the first source that converts, and
                // returnValue carries that image out.
                if (TryConvertToImage(wResult, out var returnValue) || TryConvertToImage(Vanara.PInvoke.User32.GetClassLong(Hwnd, -14), out returnValue) || TryConvertToImage(Vanara.PInvoke.User32.LoadIcon(Vanara.PInvoke.HINSTANCE.NULL, new IntPtr(32512)).DangerousGetHandle(), out returnValue))
                {
                    return returnValue;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the icon into a new 32x32 Bitmap so the result outlives the temporary Icon and
        /// bitmap disposed here; a zero handle or any conversion error returns false with a null
        /// image.
        /// </summary>
        private bool TryConvertToImage(IntPtr icon, out Image image)
        {
            var hasConverted = false;
            image = null;
            if (icon == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                using var sourceIcon = Icon.FromHandle(icon);
                using var sourceBitmap = sourceIcon.ToBitmap();
                image = new Bitmap(sourceBitmap, 32, 32);
                hasConverted = true;
            }
            catch
            {
                hasConverted = false;
            }

            return hasConverted;
        }

        /// <summary>
        /// Taken from the shared ProcessCache without the lock; a null result is not remembered, so
        /// every read retries until a process is found. The IsDestroyed setter clears it.
        /// </summary>
        public Process MainProcess
        {
            get
            {
                return _mainProcess ?? (_mainProcess = GetProcessByIdFromPool(MainProcessId));
            }
        }

        public uint MainProcessId
        {
            get
            {
                this.EnsureProcessMetadataIsSet();
                return _mainProcessId;
            }
        }

        public uint MainThreadId
        {
            get
            {
                this.EnsureProcessMetadataIsSet();
                return _mainThreadId;
            }
        }

        /// <summary>
        /// Computed once under the lock; a failing lookup is stored as Unknown, so it is never
        /// retried.
        /// </summary>
        public ProcessIntegrityLevel ProcessIntegrityLevel
        {
            get
            {
                lock (_refreshLock)
                {
                    if (processIntegrityLevel == null)
                    {
                        try
                        {
                            processIntegrityLevel = ProcessIntegrityLevelHelper.FromProcess(MainProcessId, false);
                        }
                        catch 
                        {
                            processIntegrityLevel = ProcessIntegrityLevel.Unknown;
                        }
                    }

                    return processIntegrityLevel.Value;
                }
            }
        }


        private void EnsureProcessMetadataIsSet()
        {
            lock (_refreshLock)
            {
                if (_isProcessFound)
                {
                    return;
                }

                _isProcessFound = true;
                // GetWindowThreadProcessId returns the thread id and writes the process id through
                // the out parameter in the same call.
                _mainThreadId = User32.GetWindowThreadProcessId(Hwnd, out _mainProcessId);
            }
        }

        private static Process GetProcessByIdFromPool(uint pid)
        {
            try
            {
                // Any exception from the cache lookup yields null instead of propagating to the
                // MainProcess getter.
                return ProcessCache[pid];
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Works out taskbar membership from the window's current state. Callers take _refreshLock
        /// around it, except the constructor and RaiseShowed/RaiseHidden. The final value is
        /// compared with the previous one and the change event fires only on a flip.
        /// </summary>
        private void RefreshCache()
        {
            // Once IsTaskbarWindow has been assigned explicitly, the heuristic is skipped for the
            // rest of the window's life.
            if (_isFullyProcessed)
            {
                return;
            }

            var style = (Vanara.PInvoke.User32.WindowStyles)Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_STYLE);
            var exStyle = (Vanara.PInvoke.User32.WindowStylesEx)Vanara.PInvoke.User32.GetWindowLong(Hwnd, Vanara.PInvoke.User32.WindowLongFlags.GWL_EXSTYLE);
            var wasTaskbarWindow = _isTaskbarWindow;

            // Starts from false; every path that does not set true leaves the window off the
            // taskbar.
            _isTaskbarWindow = false;

            if (IsVisible)
            {
                if (!IsCloaked)
                {
                    // A visible, uncloaked, minimized window counts regardless of its styles or
                    // owner.
                    if (IsMinimized)
                    {
                        _isTaskbarWindow = true;
                    }
                    else
                    {
                        // Owned windows are excluded; Owner resolves the owner handle through the
                        // collection and is null when there is none.
                        if (Owner != null)
                        {
                            _isTaskbarWindow = false;
                        }
                        else
                        {
                            // Frames hosted by wwahost.exe are excluded; lowercasing makes the
                            // suffix check case-insensitive.
                            if (Class == "ApplicationFrameWindow" &&
                                ModulePath != null &&
                                ModulePath.ToLowerInvariant().EndsWith(@"wwahost.exe"))
                            {
                                _isTaskbarWindow = false;
                            }
                            else
                            {
                                // The order of these tests sets priority: WS_EX_APPWINDOW wins
                                // even when WS_EX_TOOLWINDOW or WS_EX_NOACTIVATE is also set.
                                if ((exStyle & Vanara.PInvoke.User32.WindowStylesEx.WS_EX_APPWINDOW) != 0)
                                {
                                    _isTaskbarWindow = true;
                                }
                                else if ((exStyle & Vanara.PInvoke.User32.WindowStylesEx.WS_EX_NOACTIVATE) != 0)
                                {
                                    _isTaskbarWindow = false;
                                }
                                else if ((exStyle & Vanara.PInvoke.User32.WindowStylesEx.WS_EX_TOOLWINDOW) != 0)
                                {
                                    _isTaskbarWindow = false;
                                }
                                else if ((style & Vanara.PInvoke.User32.WindowStyles.WS_CHILD) != 0)
                                {
                                    _isTaskbarWindow = false;
                                }
                                else
                                {
                                    // Scores the remaining style bits and keeps the window when
                                    // the total is at least zero. Examples: overlapped with
                                    // WS_EX_WINDOWEDGE scores +1 +1 = 2 (kept); a popup with a
                                    // parent and WS_EX_WINDOWEDGE scores -1 -1 +1 = -1 (dropped);
                                    // overlapped with WS_EX_DLGMODALFRAME scores +1 -1 = 0 (kept).
                                    int taskbarScore = 0;
                                    bool assigned = false;

                                    // A window should... be overlapped to be in the taskbar
                                    if ((style & (Vanara.PInvoke.User32.WindowStyles.WS_POPUP | Vanara.PInvoke.User32.WindowStyles.WS_CHILD)) == 0)
                                    {
                                        assigned = true;
                                        taskbarScore++;
                                    }

                                    // Popup - only if no parent
                                    if ((style & Vanara.PInvoke.User32.WindowStyles.WS_POPUP) != 0)
                                    {
                                        assigned = true;
                                        taskbarScore--;

                                        if (ParentHwnd != IntPtr.Zero)
                                        {
                                            taskbarScore--;
                                        }
                                    }

                                    // Window edges - eh.
                                    if ((exStyle & (Vanara.PInvoke.User32.WindowStylesEx.WS_EX_WINDOWEDGE | Vanara.PInvoke.User32.WindowStylesEx.WS_EX_CLIENTEDGE)) != 0)
                                    {
                                        assigned = true;
                                        taskbarScore++;
                                    }

                                    // ClientEdge - nah
                                    if ((exStyle & Vanara.PInvoke.User32.WindowStylesEx.WS_EX_CLIENTEDGE) != 0)
                                    {
                                        // Together with the edge test above, WS_EX_CLIENTEDGE adds
                                        // +1 and then -1, so on its own it leaves the score
                                        // unchanged.
                                        assigned = true;
                                        taskbarScore--;
                                    }

                                    // Dialog frame - probably not
                                    if ((exStyle & Vanara.PInvoke.User32.WindowStylesEx.WS_EX_DLGMODALFRAME) != 0)
                                    {
                                        assigned = true;
                                        taskbarScore--;
                                    }

                                    if (assigned)
                                    {
                                        _isTaskbarWindow = taskbarScore >= 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // UWP frames stay off the taskbar until their process is found and they have a title,
            // whatever the style heuristic decided.
            if (_isUwpWindow && _isTaskbarWindow)
            {
                if (_uwpProcess == null)
                {
                    // A UWP window that has a pending process is not visible
                    _isTaskbarWindow = false;
                }
                else
                {
                    // The window is not actually created when the window is not visible
                    if (Title == string.Empty)
                    {
                        _isTaskbarWindow = false;
                    }
                }
            }

            // wasTaskbarWindow holds the value from before this pass, so the event fires once per
            // change and not on every refresh.
            if (wasTaskbarWindow != _isTaskbarWindow)
            {
                isTaskbarWindowChangedEventHandler?.Invoke(this, _isTaskbarWindow);
            }
        }

        public bool IsTaskbarWindow
        {
            get => _isTaskbarWindow;
            // Forces the value, permanently disables the heuristic, and raises the event even when
            // the value did not change.
            set
            {
                _isTaskbarWindow = value;
                _isFullyProcessed = true;
                isTaskbarWindowChangedEventHandler?.Invoke(this, _isTaskbarWindow);
            }
        }

        public void SwitchToWindow()
        {
            // Runs on a pool thread and returns immediately. After switching, the window is made
            // topmost to raise it above everything; if it was not topmost before, it is moved back
            // to the non-topmost band, which leaves it at the top of that band, and then it is
            // forced to the foreground.
            _ = Task.Run(() =>
            {
                _ = Vanara.PInvoke.User32.SwitchToThisWindow(Hwnd, true);

                var isTopMost = IsTopMost;

                _ = Vanara.PInvoke.User32.SetWindowPos(Hwnd, HWND.HWND_TOPMOST, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE);
                if (!isTopMost)
                {
                    _ = Vanara.PInvoke.User32.SetWindowPos(Hwnd, HWND.HWND_NOTOPMOST, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE);
                }

                NativeMethods.SetForegroundWindowForce(Hwnd, true);
            });
        }

        /// <summary>
        /// Every assignment, including null, is forwarded to _windows.ZOrderHandler; the
        /// constructor reaches this through CheckIsChromiumPopup for Chromium popups.
        /// </summary>
        public ZOrderRule ZOrderRule { get => _zorderRule; set { _zorderRule = value; _windows.ZOrderHandler.UpdateZOrderRule(this, value); }  }
    }
}
