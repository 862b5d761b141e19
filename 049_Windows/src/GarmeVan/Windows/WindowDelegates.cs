/*
 * Shared window-watching vocabulary: the outcomes of a ping, a combinable set of watchable window
 * events, and delegate signatures for raw handle-level observer callbacks and per-window
 * notifications.
 */
using System;

namespace GarmeVan.Windows
{
    public enum WindowPingResult
    {
        Pong,
        Timeout,
        WindowDestroyed
    }

    /// <summary>
    /// Each member is a distinct bit, so several events can be combined with | and tested with
    /// &amp;.
    /// </summary>
    [Flags]
    public enum WindowWatchFlags
    {
        Create = 1 << 0,
        Destroy = 1 << 1,
        Show = 1 << 2,
        Hide = 1 << 3,
        MoveOrResize = 1 << 4,
        NameChange = 1 << 5,
        Activate = 1 << 6,

        /// <summary>
        /// 255 sets bits 0 through 7, so it also includes bit 7, which no named member uses.
        /// </summary>
        All = 255
    }

    public delegate bool WindowObserverMustFilterEventHandler(Vanara.PInvoke.HWND hwnd, WindowWatchFlags flag);

    /// <summary>
    /// The watcher compares the flag to single members with ==, so each callback carries exactly
    /// one event.
    /// </summary>
    public delegate void WindowObserverEventHandler(Vanara.PInvoke.HWND hwnd, WindowWatchFlags flag);

    public delegate void WindowCreatedEventHandler(Window window);
    public delegate void WindowActivatedEventHandler(Window window);
    public delegate void WindowDeactivatedEventHandler(Window window);
    public delegate void WindowDestroyedEventHandler(Window window);
    public delegate void WindowShowedEventHandler(Window window);
    public delegate void WindowHiddenEventHandler(Window window);
    public delegate void WindowTitleChangedEventHandler(Window window);
    public delegate void WindowMovedOrResizedEventHandler(Window window);

    /// <summary>
    /// The bool carries the window's new taskbar status.
    /// </summary>
    public delegate void IsTaskbarWindowChangedEventHandler(Window window, bool isTaskbarWindow);
}
