using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Windows.ZOrder;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Windows
{
    public class Windows : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Gets the z-order handler instance
        /// </summary>
        public ZOrder.IZOrderHandler ZOrderHandler
        {
            get
            {
                return zOrderHandler;
            }
        }

        /// <summary>
        /// Retrieves all known windows that are currently not destroyed.
        /// </summary>
        public Window[] All
        {
            get
            {
                WaitForAllWindows();

                lock (objWindowLock)
                    return windows.Values.ToArray().Where(x => !x.IsDestroyed).ToArray();
            }
        }

        /// <summary>
        /// Retrieves all known taskbar windows that are currently not destroyed.
        /// </summary>
        public Window[] AllTaskbarWindows
        {
            get
            {
                WaitForAllWindows();

                lock (objWindowLock)
                    return windows.Values.ToArray().Where(x => !x.IsDestroyed && x.IsTaskbarWindow).ToArray();
            }
        }
        #endregion

        #region Private Properties

        private Window lastActiveWindow;
        private readonly ManualResetEventSlim evWaitForAllWindows = new ManualResetEventSlim(false);
        private bool hasStartedObserving;
        WindowObserver observer;

        // known windows list
        private readonly Dictionary<HWND, Window> windows = new Dictionary<HWND, Window>();

        // helper vars for thread synchronization
        private readonly object objWindowLock = new object();
        private readonly object objActiveWindowLock = new object();

        private readonly IZOrderHandler zOrderHandler;

        #endregion

        #region Constructor & Destructor

        public Windows()
        {
            zOrderHandler = new ZOrderManager(this);
        }

        public void Dispose()
        {
            observer?.Dispose();
            ZOrderHandler.Dispose();
        }

        #endregion

        #region Window Event Registration

        /// <summary>
        /// Event is fired when a window is created.
        /// </summary>
        public event WindowCreatedEventHandler Created;

        /// <summary>
        /// Event is fired when a window is activated.
        /// </summary>
        public event WindowActivatedEventHandler Activated;

        /// <summary>
        /// Event is fired when a window is deactivated.
        /// </summary>
        public event WindowDeactivatedEventHandler Deactivated;

        /// <summary>
        /// Event is fired when a window is destroyed.
        /// </summary>
        public event WindowDestroyedEventHandler Destroyed;

        /// <summary>
        /// Event is fired when a window is shown.
        /// </summary>
        public event WindowShowedEventHandler Showed;

        /// <summary>
        /// Event is fired when a window is hidden.
        /// </summary>
        public event WindowHiddenEventHandler Hidden;

        /// <summary>
        /// Event is fired when a window's title is changed.
        /// </summary>
        public event WindowTitleChangedEventHandler TitleChanged;

        /// <summary>
        /// Event is fired when a window's location or size changes.
        /// </summary>
        public event WindowMovedOrResizedEventHandler MovedOrResized;

        /// <summary>
        /// Event is fired when a window is declared a taskbar window or loses its status a taskbar window.
        /// </summary>
        public event IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged;
        #endregion


        #region Public Functions

        /// <summary>
        /// Retrieves an observed window instance based on its window handle.
        /// </summary>
        /// <param name="hwnd">Window-Handle</param>
        /// <returns>Observed Window</returns>
        internal Window FindWindowByHandle(HWND hwnd)
        {
            // if a window is not existent it will be created here on demand
            return GetWindowOrCreateIfNotExistent(hwnd, false, out _, false);
        }

        public Window GetWindow(long handle)
        {
            // if a window is not existent it will be created here on demand
            return FindWindowByHandle(new HWND(new IntPtr(handle)));
        }

        #endregion

        #region Windows Event Handling Code

        /// <summary>
        /// Gets called if a window triggers any of the events the windows observer listens on.
        /// </summary>
        /// <param name="hwnd">Window Handle of the triggering window</param>
        /// <param name="flag">Event that has been triggered</param>
        private void OnWindowsWatcher_Event(HWND hwnd, WindowWatchFlags flag)
        {
            if (flag == WindowWatchFlags.Destroy)
            {
                // window was destroyed

                // get window instance
                Window window;
                lock (objWindowLock)
                {
                    windows.TryGetValue(hwnd, out window);
                }

                // do call destroyed handler
                if (window != null)
                    OnWindow_Destroyed(window);

                return;
            }
            else if (flag == WindowWatchFlags.Create)
            {
                // window was created
                // create a window instance to observe this window
                GetWindowOrCreateIfNotExistent(hwnd, false, out _, true);

                return;
            }

            // window has an event that needs a window instance to observe it
            var isActivated = flag == WindowWatchFlags.Activate;
            var oWindow = GetWindowOrCreateIfNotExistent(hwnd, isActivated, out _, true);
            if (oWindow == null)
                return;

            oWindow.Refresh(isActivated || oWindow.IsActivated);
            switch (flag)
            {
                case WindowWatchFlags.Show:
                    OnWindow_Show(oWindow);
                    break;
                case WindowWatchFlags.Hide:
                    OnWindow_Hide(oWindow);
                    break;
                case WindowWatchFlags.NameChange:
                    OnWindow_NameChange(oWindow);
                    break;
                case WindowWatchFlags.MoveOrResize:
                    OnWindow_MoveOrSizeChange(oWindow);
                    break;
                case WindowWatchFlags.Activate:
                    OnWindow_Activated(oWindow);
                    break;
            }
        }

        private void OnWindow_Activated(Window window)
        {
            window.RaiseActivated();
        }

        private void OnWindow_Activated_RaiseEvent(Window window)
        {
            SetActiveWindow(window);
            Activated?.Invoke(window);
        }

        private void OnWindow_Show(Window window)
        {
            window.RaiseShowed();
        }

        private void OnWindow_Hide(Window window)
        {
            window.RaiseHidden();
        }

        private void OnWindow_Showed_RaiseEvent(Window window)
        {
            Showed?.Invoke(window);
        }

        private void OnWindow_Hidden_RaiseEvent(Window window)
        {
            Hidden?.Invoke(window);
        }

        /// <summary>
        /// Gets called when a window changes their name.
        /// </summary>
        /// <param name="window">Window instance of the window that has a name change</param>
        private void OnWindow_NameChange(Window window)
        {
            window.RefreshTitleCache();
            window.RaiseTitleChanged();
        }

        private void OnWindow_NameChange_RaiseEvent(Window window)
        {
            TitleChanged?.Invoke(window);
        }

        /// <summary>
        /// Gets called when a window closes and is going to be destroyed.
        /// </summary>
        /// <param name="window">Window instance of the window that is going to be destroyed</param>
        private void OnWindow_Destroyed(Window window)
        {
            window.IsDestroyed = true;
        }

        private void OnWindow_Destroyed_RunInstanceCleanup(Window window)
        {
            lock (objActiveWindowLock)
            {
                if (lastActiveWindow == window)
                    lastActiveWindow = null;
            }

            Destroyed?.Invoke(window);

            // release window instance event handlers
            window.IsTaskbarWindowChanged -= OnWindow_IsTaskbarWindowChangedRaiseEvent;
            window.Destroyed -= OnWindow_Destroyed_RunInstanceCleanup;
            window.MovedOrResized -= OnWindow_MovedOrResized_RaiseEvent;
            window.TitleChanged -= OnWindow_NameChange_RaiseEvent;
            window.Hidden -= OnWindow_Hidden_RaiseEvent;
            window.Showed -= OnWindow_Showed_RaiseEvent;
            window.Activated -= OnWindow_Activated_RaiseEvent;

            // release from stored windows list
            lock (objWindowLock)
            {
                windows.Remove(window.Hwnd);
            }
        }

        /// <summary>
        /// Gets called when a window changes their size or location.
        /// </summary>
        /// <param name="window">Window instance of the window that has a size or position change</param>
        private void OnWindow_MoveOrSizeChange(Window window)
        {
            window.RaiseMovedOrResized();
        }

        private void OnWindow_MovedOrResized_RaiseEvent(Window window)
        {
            MovedOrResized?.Invoke(window);
        }

        /// <summary>
        /// Gets called when a window is declared a taskbar window or loses its status a taskbar window.
        /// </summary>
        /// <param name="window">Window handle of toggling window</param>
        /// <param name="isTaskbarWindow">Window state</param>
        private void OnWindow_IsTaskbarWindowChangedRaiseEvent(Window window, bool isTaskbarWindow)
        {
            IsTaskbarWindowChanged?.Invoke(window, isTaskbarWindow);
        }
        #endregion

        #region Windows Instance Management

        /// <summary>
        /// Gets a window instance from the known window instances or creates a new instance, if the specified window handle is unknown.
        /// </summary>
        /// <param name="hwnd">Window Handle</param>
        /// <param name="bIsActivated">Activation state that is passed to the first refresh of a newly created window.</param>
        /// <param name="bCreated">Is always set to <c>false</c>.</param>
        /// <param name="bFilterWindows"><c>true</c> when windows that must be ignored (see <see cref="MustIgnoreWindow"/>) should be filtered out. 
        ///                              <c>false</c> if this check should be skipped.</param>
        /// <returns><c>null</c> on error or window does not need to be observed. <see cref="Window"/> instance otherwise.</returns>
        private Window GetWindowOrCreateIfNotExistent(HWND hwnd, bool bIsActivated, out bool bCreated, bool bFilterWindows)
        {
            bCreated = false;
            lock (objWindowLock)
            {
                // window already known to us
                if (windows.TryGetValue(hwnd, out Window knownWindow))
                {
                    return knownWindow;
                }

                // window is unknown to us
                if (bFilterWindows && MustIgnoreWindow(hwnd))
                {
                    // window must be ignored, dont care
                    return null;
                }

                // create window instance that observes the HWND
                var newWindow = new Window(this, hwnd);

                // check if we are able to observe this window
                // check if window is destroyed right here
                if (newWindow.IsDestroyed)
                {
                    // dont observe this window (cant find process or whatever)
                    return null;
                }

                // store new window instance
                windows.Add(hwnd, newWindow);

                // call window event handler
                newWindow.IsTaskbarWindowChanged += OnWindow_IsTaskbarWindowChangedRaiseEvent;
                newWindow.Destroyed += OnWindow_Destroyed_RunInstanceCleanup;
                newWindow.MovedOrResized += OnWindow_MovedOrResized_RaiseEvent;
                newWindow.TitleChanged += OnWindow_NameChange_RaiseEvent;
                newWindow.Hidden += OnWindow_Hidden_RaiseEvent;
                newWindow.Showed += OnWindow_Showed_RaiseEvent;
                newWindow.Activated += OnWindow_Activated_RaiseEvent;

                // fetch window data
                newWindow.RefreshTitleCache();

                newWindow.Refresh(bIsActivated);

                // created new window instance, do raise event
                Created?.Invoke(newWindow);


                return newWindow;
            }
        }

        /// <summary>
        /// Replaced the last active window with a new window.
        /// Calls <see cref="Deactivated"/> event handler for the last active window.
        /// </summary>
        ///<param name="window">Newly active window</param>
        private void SetActiveWindow(Window window)
        {
            lock (objActiveWindowLock)
            {
                if (lastActiveWindow != null && lastActiveWindow != window)
                {
                    // deactivate current
                    lastActiveWindow.Refresh(false);
                    lastActiveWindow.RaiseDeactivated();

                    Deactivated?.Invoke(lastActiveWindow);
                }

                // update reference to active window
                lastActiveWindow = window;
            }
        }
        #endregion

        #region Helper / Debug Functions

        public void WaitForAllWindows()
        {
            Start();
            evWaitForAllWindows.Wait();
        }

        protected virtual bool MustIgnoreWindow(HWND hwnd)
        {
            if (windows.ContainsKey(hwnd))
                return true;

            var windowStyleEnum = (WindowStyles)GetWindowLong(hwnd, WindowLongFlags.GWL_STYLE);
            var windowStyleExEnum = (WindowStylesEx)GetWindowLong(hwnd, WindowLongFlags.GWL_EXSTYLE);

            var isPopupWindow = (windowStyleEnum & WindowStyles.WS_POPUP) == WindowStyles.WS_POPUP;
            var isOverlappedWindow = !((windowStyleEnum & WindowStyles.WS_CHILD) == WindowStyles.WS_CHILD) && !((windowStyleEnum & WindowStyles.WS_POPUP) == WindowStyles.WS_POPUP);
            var isAppWindow = ((windowStyleExEnum & WindowStylesEx.WS_EX_APPWINDOW) == WindowStylesEx.WS_EX_APPWINDOW || (windowStyleExEnum & WindowStylesEx.WS_EX_OVERLAPPEDWINDOW) == WindowStylesEx.WS_EX_OVERLAPPEDWINDOW);


            if (isAppWindow || isPopupWindow || isOverlappedWindow)
                return false;

            return true;
        }

        public void PerformWindowsZOrderCheck(HWND hwnd)
        {
            ZOrderHandler.NotifyPossibleWindowZOrderChanged(hwnd);
        }

        public void Start()
        {
            lock (objWindowLock)
            {
                if (hasStartedObserving)
                    return;

                hasStartedObserving = true;
            }

            observer = new WindowObserver(0u, 0u);
            observer.Activated += OnWindowsWatcher_Event;
            observer.Show += OnWindowsWatcher_Event;
            observer.Created += OnWindowsWatcher_Event;
            observer.Destroy += OnWindowsWatcher_Event;
            observer.Hide += OnWindowsWatcher_Event;
            observer.NameChanged += OnWindowsWatcher_Event;
            observer.LocationOrSizeChanged += OnWindowsWatcher_Event;

            // start observer
            observer.StartObservation(WindowWatchFlags.All);

            System.Threading.Tasks.Task.Run(() =>
            {
                // get all currently visible windows
                EnumWindows((handle, p) =>
                {
                    GetWindowOrCreateIfNotExistent(handle, false, out _, true);
                    return true;
                }, IntPtr.Zero);

                // windows instances are loaded now
                evWaitForAllWindows.Set();
            });
        }
        #endregion
    }

}
