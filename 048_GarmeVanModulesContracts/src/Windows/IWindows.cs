/*
 * Root RPC contract for desktop windows, together with the delegates, enums and priority constants
 * that the window contracts share. It lists all and taskbar windows, reports the current and
 * active ones, raises global window events, finds windows by handle or filter, and creates
 * watchers. Most members are RPC-exposed. TriggerZOrderHandler has no RPC attribute.
 */
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Windows;

namespace GarmeVan.Modules.Contracts.Windows;

/// <summary>
/// These attributes name ZOrderPreference and WindowPingResult for the JavaScript proxy;
/// IWindow.SetZOrderPreference takes the first and IWindow.Ping returns the second.
/// </summary>
[RPC("garmeVan.windows")]
[RPCIncludeEnumInJavaScriptProxy(typeof(ZOrderPreference))]
[RPCIncludeEnumInJavaScriptProxy(typeof(WindowPingResult))]
public interface IWindows
{
    [RPC]
    IWindow[] All { get; }


    [RPC]
    IWindow[] AllTaskbarWindows { get; }


    [RPC]
    IWindow Current { get; }


    [RPC]
    IWindow Active { get; }


    /// <summary>
    /// The shell handle and HasShell request ONCE_PER_COMMAND caching.
    /// </summary>
    [RPC(CacheType.ONCE_PER_COMMAND)]
    long ShellWindowHandle { get; }


    [RPC(CacheType.ONCE_PER_COMMAND)]
    bool HasShell { get; }


    [RPC]
    bool LogZOrderChanges { get; set; }


    [RPC]
    event WindowActivatedEventHandler Activated;


    [RPC]
    event WindowCreatedEventHandler Created;


    [RPC]
    event WindowDeactivatedEventHandler Deactivated;


    [RPC]
    event WindowDestroyedEventHandler Destroyed;


    [RPC]
    event WindowHiddenEventHandler Hidden;


    [RPC]
    event WindowShowedEventHandler Showed;


    [RPC]
    event WindowTitleChangedEventHandler TitleChanged;


    [RPC]
    event WindowMovedOrResizedEventHandler MovedOrResized;


    [RPC]
    event IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged;


    [RPC]
    event WindowApplicationChangedEventHandler ApplicationChanged;


    [RPC]
    event WindowTagChangedEventHandler TagChanged;


    [RPC]
    IWindow FindByHandle(long handle);


    [RPC]
    IWindow[] FindByFilter(Configuration.WindowFilter filter);


    [RPC]
    void MinimizeAll();


    [RPC]
    void UndoMinimizeAll();


    [RPC]
    bool CloseChildWindows(long parentHandle, string className);


    /// <summary>
    /// config defaults to null, so callers may pass only the filters.
    /// </summary>
    [RPC]
    IWindowWatcher CreateWatcher(Configuration.WindowFilter[] filters, WindowWatcherConfig config = null);

    void TriggerZOrderHandler();
}

public delegate void IsTaskbarWindowChangedEventHandler(IWindow window, bool isTaskbarWindow);

public enum NotificationIconAction
{
    LeftClick,
    RightClick,
    DoubleClick
}

public delegate void NotificationIconChangedEventHandler<T>(INotificationIcon icon, T newValue);

public delegate void NotificationIconEventHandler(INotificationIcon icon);

public delegate void WindowActivatedEventHandler(IWindow window);

public delegate void WindowApplicationChangedEventHandler(IWindow window, IApplication application);

/// <summary>
/// Unlike the other window delegates, this one passes the title, class name and handle instead of
/// an IWindow.
/// </summary>
public delegate void WindowBlockedEventHandler(string title, string className, long hwnd);

public delegate void WindowCreatedEventHandler(IWindow window);

public delegate void WindowDeactivatedEventHandler(IWindow window);

public delegate void WindowDestroyedEventHandler(IWindow window);

public delegate void WindowHiddenEventHandler(IWindow window);

public delegate void WindowMovedOrResizedEventHandler(IWindow window);

public delegate void WindowShowedEventHandler(IWindow window);

public delegate void WindowTagChangedEventHandler(IWindow window, string tag);

public delegate void WindowTitleChangedEventHandler(IWindow window);

public delegate void WindowWatcherEventHandler(IWindow window);

/// <summary>
/// None is listed first, so it is the default value, 0.
/// </summary>
public enum ZOrderPreference
{
    None,
    Bottom,
    Top,
    Zero,
    AlignedToGarmeVanWindows,
    AlwaysOnTop
}

/// <summary>
/// The reserved priorities count down by one from int.MaxValue minus one: Magnification is
/// 2147483646 and VirtualKeyboard is 2147483639, int.MaxValue minus 8. Default stays at 0.
/// </summary>
public static class ZOrderPriority
{
    public const int Default = 0;
    public const int Magnification = 2147483646; // int max value minus one, should be near to the magnifiers skeleton window for correct rendering
    public const int ScreenReaderFocus = 2147483645;
    public const int ScreenReaderCurrent = 2147483644;
    public const int ScreenReaderTextRange = 2147483643;
    public const int ScreenReaderOther = 2147483642;
    public const int MouseHighlight = 2147483641;
    public const int RemoteControl = 2147483640;
    public const int VirtualKeyboard = 2147483639;
}
