/*
 * Keeps a fixed set of shell windows, identified by the window class names held in the static
 * fields, out of view while suppression is enabled. Turning Enabled on installs a WinEvent hook on
 * a shared UI dispatcher, so each created or shown window passes through OnWinEvent, and then
 * sweeps windows that already exist with HideWindows. Some classes are hidden, others are closed
 * by message, and the explorer class is closed only while SuppressWindowsExplorerWindows is set.
 * Turning Enabled off removes the hook, releases the dispatcher and shows again the three groups
 * that are hidden. The Enabled setter and StartShellMonitoring share one lock, and Dispose simply
 * disables.
 */
namespace GarmeVan.Common.Shell
{
    using Common.Module.Dispatchers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Vanara.PInvoke;
    using GarmeVan.Common.LM;
    using GarmeVan.Common.Contracts.Logger;

    #region Class WindowsUiSuppressor
    /// <summary>
    ///     Defines the <see cref="WindowsUiSuppressor" />
    /// </summary>
    public class WindowsUiSuppressor : ILogGenerator, IDisposable
    {
        /// <summary>
        /// Serialises the enable and disable sequences in the Enabled setter and the sweep in
        /// StartShellMonitoring. The hook callback does not take it.
        /// </summary>
        private readonly object syncRoot = new object();
        #region Fields

        /// <summary>
        ///     Defines the classNameWindowClass
        /// </summary>
        private static readonly string classNameWindowClass = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 83, 255, 105, 255, 116, 255, 101, 255, 75, 255, 105, 255, 111, 255, 115, 255, 107, 255, 66, 255, 114, 255, 111, 255, 119, 255, 115, 255, 101, 255, 114, 255, 87, 255, 105, 255, 110, 255, 100, 255, 111, 255, 119, 255, 67, 255, 108, 255, 97, 255, 115, 255, 115, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the classNameWindowStart
        /// </summary>
        private static readonly string classNameWindowStart = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 67, 255, 101, 255, 110, 255, 116, 255, 114, 255, 97, 255, 108, 255, 87, 255, 105, 255, 110, 255, 100, 255, 111, 255, 119, 255, 73, 255, 110, 255, 116, 255, 101, 255, 114, 255, 109, 255, 101, 255, 100, 255, 105, 255, 97, 255, 116, 255, 101, 255, 68, 255, 111, 255, 109, 255, 97, 255, 105, 255, 110, 255, 87, 255, 97, 255, 116, 255, 99, 255, 104, 255, 87, 255, 105, 255, 110, 255, 100, 255, 111, 255, 119, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the windowNameWindowStart
        /// </summary>
        private static readonly string windowNameWindowStart = string.Empty;

        /// <summary>
        ///     Defines the classNameProgMan
        /// </summary>
        private static readonly string classNameProgMan = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 80, 255, 114, 255, 111, 255, 103, 255, 77, 255, 97, 255, 110, 255, 97, 255, 103, 255, 101, 255, 114, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the classNameSystemTaskList
        /// </summary>
        private static readonly string classNameSystemTaskList = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 83, 255, 121, 255, 115, 255, 116, 255, 101, 255, 109, 255, 84, 255, 97, 255, 115, 255, 107, 255, 76, 255, 105, 255, 115, 255, 116, 255, 87, 255, 105, 255, 110, 255, 100, 255, 111, 255, 119, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the classNameShellIeDdeEvent
        /// </summary>
        private static readonly string classNameShellIeDdeEvent = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 83, 255, 104, 255, 101, 255, 108, 255, 108, 255, 73, 255, 69, 255, 68, 255, 100, 255, 101, 255, 69, 255, 118, 255, 101, 255, 110, 255, 116, 255, 87, 255, 110, 255, 100, 255, 67, 255, 108, 255, 97, 255, 115, 255, 115, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the classNameShellCpl
        /// </summary>
        private static readonly string classNameShellCpl = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 83, 255, 104, 255, 101, 255, 108, 255, 108, 255, 67, 255, 112, 255, 108, 255, 67, 255, 108, 255, 97, 255, 115, 255, 115, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the classNameCabinetWClass
        /// </summary>
        private static readonly string classNameCabinetWClass = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 67, 255, 97, 255, 98, 255, 105, 255, 110, 255, 101, 255, 116, 255, 87, 255, 67, 255, 108, 255, 97, 255, 115, 255, 115, 255, 5, 255, 6, 255 });

        /// <summary>
        ///     Defines the applicationForceQuitPath
        /// </summary>
        private static readonly string applicationForceQuitPath = Encoding.Unicode.GetString(new byte[] { 2, 255, 3, 255, 109, 255, 115, 255, 104, 255, 116, 255, 97, 255, 46, 255, 101, 255, 120, 255, 101, 255, 5, 255, 6, 255 });


        #endregion

        #region Fields
        /// <summary>
        ///     Defines the sharedWindowDispatcher
        /// </summary>
        private SharedWindowDispatcher sharedWindowDispatcher;

        /// <summary>
        ///     Defines the windowEventHook
        /// </summary>
        private Vanara.PInvoke.User32.HWINEVENTHOOK windowEventHook;

        /// <summary>
        ///     Defines the enabled
        /// </summary>
        private bool enabled;

        /// <summary>
        ///     Defines the suppressWindowsExplorerWindows
        /// </summary>
        private bool suppressWindowsExplorerWindows;

        /// <summary>
        ///     Defines the LogGenerated
        /// </summary>
        private LogGeneratedEventHandler logGenerated;
        #endregion


        #region Properties
        /// <summary>
        ///     Gets or sets a value indicating whether SuppressWindowsExplorerWindows
        /// </summary>
        public bool SuppressWindowsExplorerWindows
        {
            get
            {
                return this.suppressWindowsExplorerWindows;
            }

            // This flag is not under the lock. It is read on every hook event and every sweep, so
            // a change takes effect on the next event or sweep without re-enabling.
            set
            {
                this.suppressWindowsExplorerWindows = value;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether Enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                lock (syncRoot)
                {
                    return enabled;
                }
            }

            set
            {
                lock (syncRoot)
                {
                    // Setting the current value does nothing, so the hook is never installed
                    // twice. StopEventHook is reached only after a StartEventHook, which it needs
                    // because it uses sharedWindowDispatcher without a null check.
                    if (enabled == value)
                    {
                        return;
                    }

                    enabled = value;
                    if (enabled)
                    {
                        this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor starting...", nameof(WindowsUiSuppressor)));

                        // The hook is installed before the sweep, so a window that appears while
                        // the sweep runs is still caught by the hook.
                        StartEventHook();

                        HideWindows();

                        this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor started.", nameof(WindowsUiSuppressor)));
                    }
                    else
                    {
                        this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor stopping...", nameof(WindowsUiSuppressor)));

                        // The hook is removed before ShowWindows. In the reverse order, each
                        // SW_SHOW would raise a show event, and the still-active hook would hide
                        // that window again.
                        StopEventHook();

                        ShowWindows();

                        this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor stopped.", nameof(WindowsUiSuppressor)));
                    }
                }
            }
        }
        #endregion


        #region Methods
        /// <summary>
        ///     The StopEventHook
        /// </summary>
        private void StopEventHook()
        {
            // Unhooking goes through the same dispatcher that installed the hook, and the handle
            // is then zeroed. Afterwards the dispatcher is disposed and the field cleared, so the
            // next enable obtains a fresh dispatcher.
            sharedWindowDispatcher.Invoke(() =>
            {
                Vanara.PInvoke.User32.UnhookWinEvent(this.windowEventHook);
                this.windowEventHook = (Vanara.PInvoke.User32.HWINEVENTHOOK)IntPtr.Zero;
            }, nameof(WindowsUiSuppressor), "Unregister Windows Events", "sharedWindowDispatcher");

            sharedWindowDispatcher.Dispose();
            sharedWindowDispatcher = null;

            this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor stopping shared window event hook done", nameof(WindowsUiSuppressor)));
        }

        /// <summary>
        ///     The StartEventHook
        /// </summary>
        private void StartEventHook()
        {
            // The hook is set inside Invoke so that it belongs to the dispatcher's thread. With
            // WINEVENT_OUTOFCONTEXT and process and thread ids of zero, events from all processes
            // are delivered to this process on that thread.
            sharedWindowDispatcher = KnownSharedDispatchers.UI(nameof(WindowsUiSuppressor));

            sharedWindowDispatcher.Invoke(() =>
            {
                // The range from EVENT_OBJECT_CREATE to EVENT_OBJECT_SHOW also includes
                // EVENT_OBJECT_DESTROY, which OnWinEvent filters out.
                this.windowEventHook = (Vanara.PInvoke.User32.HWINEVENTHOOK)Vanara.PInvoke.User32.SetWinEventHook(Vanara.PInvoke.User32.EventConstant.EVENT_OBJECT_CREATE, Vanara.PInvoke.User32.EventConstant.EVENT_OBJECT_SHOW, (Vanara.PInvoke.HINSTANCE)IntPtr.Zero, GarmeVan.Common.Module.CallbackGCCollectPreventer<Vanara.PInvoke.User32.WinEventProc>.PreventGCCollect(OnWinEvent), 0, 0, Vanara.PInvoke.User32.WINEVENT.WINEVENT_OUTOFCONTEXT);
            }, nameof(WindowsUiSuppressor), nameof(KnownSharedDispatchers.UI), nameof(sharedWindowDispatcher));

            this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor starting shared window event hook done", nameof(WindowsUiSuppressor)));
        }

        /// <summary>
        ///     The OnWinEvent
        /// </summary>
        /// <param name="hook">The hook<see cref="Vanara.PInvoke.User32.HWINEVENTHOOK"/></param>
        /// <param name="eventType">The eventType<see cref="Vanara.PInvoke.User32.EventConstant"/></param>
        /// <param name="hwnd">The hwnd<see cref="Vanara.PInvoke.HWND"/></param>
        /// <param name="objectId">The objectId<see cref="Vanara.PInvoke.User32.ObjectIdentifier"/></param>
        /// <param name="childId">The childId<see cref="int"/></param>
        /// <param name="eventThread">The eventThread<see cref="uint"/></param>
        /// <param name="eventTime">The eventTime<see cref="uint"/></param>
        private void OnWinEvent(Vanara.PInvoke.User32.HWINEVENTHOOK hook, Vanara.PInvoke.User32.EventConstant eventType, Vanara.PInvoke.HWND hwnd, Vanara.PInvoke.User32.ObjectIdentifier objectId, int childId, uint eventThread, uint eventTime)
        {
            // Only creation and show events continue; destroy events from the hooked range end
            // here.
            if (eventType != Vanara.PInvoke.User32.EventConstant.EVENT_OBJECT_SHOW && eventType != Vanara.PInvoke.User32.EventConstant.EVENT_OBJECT_CREATE)
            {
                return;
            }

            // The class name is read into a 256-character buffer and compared by exact string
            // equality. The checks below run in order and each match returns, so a window receives
            // at most one action.
            string className = NativeWin32.NativeMethods.GetClassName(hwnd, 256);

            // A window of this class is hidden only when its title equals windowNameWindowStart.
            // The debug entry is written and the method returns either way, so a cabinet window
            // with any other title is left visible.
            if (className == classNameCabinetWClass)
            {
                StringBuilder title = new StringBuilder(256);
                Vanara.PInvoke.User32.InternalGetWindowText(hwnd, title, 256);
                if (title.ToString() == windowNameWindowStart)
                {
                    Vanara.PInvoke.User32.ShowWindow(hwnd, Vanara.PInvoke.ShowWindowCommand.SW_HIDE);
                }

                this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received windows cabinet...", nameof(WindowsUiSuppressor)));
                return;
            }

            if (className == classNameShellCpl)
            {
                Vanara.PInvoke.User32.ShowWindow(hwnd, Vanara.PInvoke.ShowWindowCommand.SW_HIDE);

                this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received shell cpl...", nameof(WindowsUiSuppressor)));
                return;
            }

            if (className == classNameWindowStart)
            {
                Vanara.PInvoke.User32.ShowWindow(hwnd, Vanara.PInvoke.ShowWindowCommand.SW_HIDE);

                this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received start title...", nameof(WindowsUiSuppressor)));
                return;
            }

            // Windows of these two classes are sent WM_SYSCOMMAND with SC_CLOSE instead of being
            // hidden. SendMessage blocks until the target window has processed the message.
            if (className == classNameSystemTaskList || className == classNameShellIeDdeEvent)
            {
                Vanara.PInvoke.User32.SendMessage(hwnd, Vanara.PInvoke.User32.WindowMessage.WM_SYSCOMMAND, new IntPtr((long)Vanara.PInvoke.User32.SysCommand.SC_CLOSE));

                this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received task list...", nameof(WindowsUiSuppressor)));
                return;
            }

            // For this class the action depends on the owning process: the window is hidden only
            // when the process path ends with applicationForceQuitPath. A null path makes the test
            // false. A non-matching window falls through to the next check, which compares against
            // a different class, so nothing further happens to it.
            if (className == classNameProgMan)
            {
                string path = NativeWin32.NativeMethods.GetProcessPathFromWindowHandle(hwnd);
                if (path?.EndsWith(applicationForceQuitPath) == true)
                {
                    Vanara.PInvoke.User32.ShowWindow(hwnd, Vanara.PInvoke.ShowWindowCommand.SW_HIDE);

                    this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received force quit...", nameof(WindowsUiSuppressor)));
                    return;
                }
            }

            // Windows of this class receive a plain WM_CLOSE, and only while
            // SuppressWindowsExplorerWindows is true; otherwise they are left alone.
            if (className == classNameWindowClass)
            {
                if (SuppressWindowsExplorerWindows)
                {
                    Vanara.PInvoke.User32.SendMessage(hwnd, Vanara.PInvoke.User32.WindowMessage.WM_CLOSE);

                    this.logGenerated?.Invoke(LogEntry.Debug("WindowsUiSuppressor received win explorer...", nameof(WindowsUiSuppressor)));
                    return;
                }
            }
        }

        /// <summary>
        ///     Called once an explorer shell has been started: hides again what it brought up, while suppression is on.
        /// </summary>
        public void StartShellMonitoring()
        {
            // Takes the same lock as the Enabled setter, so the sweep cannot overlap an enable or
            // disable. When suppression is off, it does nothing.
            lock (syncRoot)
            {
                if (enabled)
                {
                    HideWindows();
                }
            }
        }

        /// <summary>
        ///     The HideWindows
        /// </summary>
        internal void HideWindows()
        {
            // Hides the same three groups that OnWinEvent hides, using the same class and title
            // pairs, so windows that existed before the hook was installed are treated like new
            // ones.
            foreach (Vanara.PInvoke.HWND wndKeyboard in Module.WindowSearcher.Search(classNameCabinetWClass, windowNameWindowStart)
                        .Concat(Module.WindowSearcher.Search(classNameShellCpl, null))
                        .Concat(Module.WindowSearcher.Search(classNameWindowStart, null)))
            {
                Vanara.PInvoke.User32.ShowWindow(wndKeyboard, Vanara.PInvoke.ShowWindowCommand.SW_HIDE);
            }

            // The task list and DDE windows are searched among the desktop window's children. Each
            // FindWindowEx call passes the previous hit as the child to start after, walking the
            // windows one by one until it returns NULL.
            var wndUserProcess = Vanara.PInvoke.User32.GetDesktopWindow();

            // Close task list windows by sending WM_SYSCOMMAND
            {
                // Handles are collected first and closed afterwards, so closing a window does not
                // disturb the FindWindowEx walk that is still in progress.
                List<Vanara.PInvoke.HWND> toBeClosed = new List<Vanara.PInvoke.HWND>();
                Vanara.PInvoke.HWND start = Vanara.PInvoke.User32.FindWindowEx(wndUserProcess, Vanara.PInvoke.HWND.NULL, classNameSystemTaskList, null);
                while (start != Vanara.PInvoke.HWND.NULL)
                {
                    toBeClosed.Add(start);
                    start = Vanara.PInvoke.User32.FindWindowEx(wndUserProcess, start, classNameSystemTaskList, null);
                }

                Vanara.PInvoke.HWND startIe = Vanara.PInvoke.User32.FindWindowEx(wndUserProcess, Vanara.PInvoke.HWND.NULL, classNameShellIeDdeEvent, null);
                while (startIe != Vanara.PInvoke.HWND.NULL)
                {
                    toBeClosed.Add(startIe);
                    startIe = Vanara.PInvoke.User32.FindWindowEx(wndUserProcess, startIe, classNameShellIeDdeEvent, null);
                }

                foreach (Vanara.PInvoke.HWND taskListHwnd in toBeClosed)
                {
                    Vanara.PInvoke.User32.SendMessage(taskListHwnd, Vanara.PInvoke.User32.WindowMessage.WM_SYSCOMMAND, new IntPtr((long)Vanara.PInvoke.User32.SysCommand.SC_CLOSE));
                }

                // Close Windows Explorer windows
                if (this.SuppressWindowsExplorerWindows)
                {
                    List<Vanara.PInvoke.HWND> toBeClosedExplorer = new List<Vanara.PInvoke.HWND>();
                    // A parent of IntPtr.Zero makes FindWindowEx search the desktop's children, so
                    // this covers top-level windows in the same way as the loops above. The
                    // windows are again collected before any is sent WM_CLOSE.
                    Vanara.PInvoke.HWND startExplorer = Vanara.PInvoke.User32.FindWindowEx(IntPtr.Zero, Vanara.PInvoke.HWND.NULL, classNameWindowClass, null);
                    while (startExplorer != Vanara.PInvoke.HWND.NULL)
                    {
                        toBeClosedExplorer.Add(startExplorer);
                        startExplorer = Vanara.PInvoke.User32.FindWindowEx(IntPtr.Zero, startExplorer, classNameWindowClass, null);
                    }

                    foreach (Vanara.PInvoke.HWND taskListHwnd in toBeClosedExplorer)
                    {
                        Vanara.PInvoke.User32.SendMessage(taskListHwnd, Vanara.PInvoke.User32.WindowMessage.WM_CLOSE);
                    }
                }
            }
        }

        /// <summary>
        ///     The ShowWindows
        /// </summary>
        private void ShowWindows()
        {
            // Restores only the three groups that were hidden with SW_HIDE, including any that
            // were already hidden before suppression began. Windows closed by message are gone and
            // are not reopened.
            foreach (Vanara.PInvoke.HWND wndKeyboard in Module.WindowSearcher.Search(classNameCabinetWClass, windowNameWindowStart)
                        .Concat(Module.WindowSearcher.Search(classNameShellCpl, null))
                        .Concat(Module.WindowSearcher.Search(classNameWindowStart, null)))
            {
                Vanara.PInvoke.User32.ShowWindow(wndKeyboard, Vanara.PInvoke.ShowWindowCommand.SW_SHOW);
            }
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            // Runs the full stop sequence when suppression is on. On an instance never enabled, or
            // on a second call, the setter returns early and nothing happens.
            this.Enabled = false;
        }
        #endregion


        #region Interface ILogGenerator

        /// <summary>
        ///     Defines the <see cref="LogGenerated" />
        /// </summary>
        public event LogGeneratedEventHandler LogGenerated
        {
            // Subscribes without a lock. The combined delegate is stored only if the field still
            // holds the list it was built from; otherwise the loop retries, so concurrent adds are
            // not lost.
            add
            {
                LogGeneratedEventHandler previous;
                LogGeneratedEventHandler current = logGenerated;
                do
                {
                    previous = current;
                    LogGeneratedEventHandler between = (LogGeneratedEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref logGenerated, between, previous);
                }
                while (current != previous);
            }

            // Uses the same retry loop with Delegate.Remove. Removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                LogGeneratedEventHandler previous;
                LogGeneratedEventHandler current = logGenerated;
                do
                {
                    previous = current;
                    LogGeneratedEventHandler between = (LogGeneratedEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref logGenerated, between, previous);
                }
                while (current != previous);
            }
        }
        #endregion
    }
    #endregion
}
