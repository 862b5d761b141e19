/*
 * Describes a desktop window as a lifetime-aware RPC object. It links the window to its
 * application, process, display and neighbours: Parent, Owner, Root, Children and OwnedWindows
 * return further IWindow instances, so callers can walk the hierarchy. It exposes geometry, state
 * flags and native window properties, and it lets callers move, resize, activate, close and
 * z-order the window. Its events use the same handler types as the matching events on IWindows.
 */
using JsonRPC;
using Newtonsoft.Json;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Watchdog;
using GarmeVan.Windows;
using GarmeVan.Windows.ZOrder;
using System.Diagnostics;
using System.Threading.Tasks;
using GarmeVan.Configuration;
using Rectangle = GarmeVan.Configuration.Rectangle;
using WindowFilter = GarmeVan.Configuration.WindowFilter;

namespace GarmeVan.Modules.Contracts.Windows;

[RPC("garmeVan.window")]
public interface IWindow : IRPCLifeTimeAwareInstance
{
    [RPC]
    IApplication Application { get; }


    [RPC]
    WatchdogProcessRelationship RelationshipToApplication { get; }


    [RPC]
    WindowAreaRestrictionConfig AreaRestriction { get; set; }


    /// <summary>
    /// This flag, Class, Handle, IconDataURI, ModulePath and CommandLine request ONCE_PER_COMMAND
    /// caching in their RPC attribute, unlike the plain state flags.
    /// </summary>
    [RPC(CacheType.ONCE_PER_COMMAND)]
    bool BelongsGarmeVan { get; }


    [RPC]
    IWindow[] Children { get; }


    [RPC]
    IWindow[] OwnedWindows { get; }


    [RPC(CacheType.ONCE_PER_COMMAND)]
    string Class { get; }


    [RPC]
    bool Enabled { get; set; }


    /// <summary>
    /// Handle gives the native handle as a long for RPC callers. Hwnd below is the Vanara HWND form
    /// and carries no RPC attribute.
    /// </summary>
    [RPC(CacheType.ONCE_PER_COMMAND)]
    long Handle { get; }


    Vanara.PInvoke.HWND Hwnd { get; }


    /// <summary>
    /// Newtonsoft's JsonIgnore keeps this synchronous getter out of JSON serialization.
    /// GetIconDataURIAsync is the Task-returning variant.
    /// </summary>
    [JsonIgnore]
    [RPC(CacheType.ONCE_PER_COMMAND)]
    string IconDataURI { get; }



    [RPC(CacheType.ONCE_PER_COMMAND)]
    Task<string> GetIconDataURIAsync();


    [RPC]
    bool IsActivated { get; }


    [RPC]
    void SetForcedActivationState(bool isActivated);


    [RPC]
    bool IsDestroyed { get; }


    [RPC]
    bool IsMaximized { get; set; }


    [RPC]
    bool IsMinimized { get; set; }


    [RPC]
    bool IsTaskbarWindow { get; set; }


    [RPC]
    bool IsTopMost { get; set; }


    [RPC]
    bool IsVisible { get; set; }


    [RPC]
    bool KeepInBackground { get; set; }


    /// <summary>
    /// The process object and the process and thread ids carry no RPC attribute.
    /// </summary>
    Process MainProcess { get; }

    uint MainProcessId { get; }

    uint MainThreadId { get; }


    [RPC(CacheType.ONCE_PER_COMMAND)]
    string ModulePath { get; }


    [RPC]
    IWindow Owner { get; }


    [RPC]
    bool IsPopup { get; }


    [RPC]
    bool IsOverlapped { get; }


    [RPC]
    bool IsChild { get; }


    [RPC]
    IWindow Parent { get; }


    [RPC]
    Rectangle Rectangle { get; set; }


    [RPC]
    Rectangle ClientRectangle { get; }


    [RPC]
    IWindow Root { get; }


    [RPC]
    string Tag { get; set; }


    [RPC]
    string Title { get; }


    [RPC(CacheType.ONCE_PER_COMMAND)]
    string CommandLine { get; }
    
    [RPC]
    bool AllowWorkAreaChanges { get; set; }


    /// <summary>
    /// Both property calls default isWide to true. The value is a native-sized integer, nint.
    /// </summary>
    [RPC]
    void SetProperty(string name, nint value, bool isWide = true);


    [RPC]
    void RemoveProperty(string name, bool isWide = true);


    [RPC]
    WindowProperty[] Properties { get; }


    [RPC]
    event WindowActivatedEventHandler Activated;


    [RPC]
    event WindowApplicationChangedEventHandler ApplicationChanged;


    [RPC]
    event WindowDeactivatedEventHandler Deactivated;


    [RPC]
    event WindowHiddenEventHandler Hidden;


    [RPC]
    event IsTaskbarWindowChangedEventHandler IsTaskbarWindowChanged;


    [RPC]
    event WindowMovedOrResizedEventHandler MovedOrResized;


    [RPC]
    event WindowShowedEventHandler Showed;


    [RPC]
    event WindowTagChangedEventHandler TagChanged;


    [RPC]
    event WindowTitleChangedEventHandler TitleChanged;


    [RPC]
    void SetPosition(int x, int y);


    [RPC]
    void SetSize(int width, int height);


    [RPC]
    ZOrderRule GetZOrderRule();


    /// <summary>
    /// The z-order setters and the close calls pass CacheType.ONLY_ONCE plus true in their RPC
    /// attribute.
    /// </summary>
    [RPC(CacheType.ONLY_ONCE, true)]
    void SetZOrderRule(ZOrderRule rule);


    /// <summary>
    /// The priority defaults to ZOrderPriority.Default, 0, well below the reserved values near
    /// int.MaxValue, such as Magnification at 2147483646.
    /// </summary>
    [RPC(CacheType.ONLY_ONCE, true)]
    void SetZOrderPreference(ZOrderPreference preference, int priority = ZOrderPriority.Default);


    [RPC]
    bool IsMatchingFilter(WindowFilter filter);


    [RPC]
    IWindow[] FindChildren(WindowFilter filter);


    [RPC]
    void Activate();


    [RPC]
    void BringToTop();


    [RPC(CacheType.ONLY_ONCE, true)]
    void SetForegroundWindow();


    [RPC(CacheType.ONLY_ONCE, true)]
    void Close(bool useSysCommand = false);


    [RPC(CacheType.ONLY_ONCE, true)]
    void CloseWithCommand(int commandId);


    [RPC]
    void Flash();


    [RPC]
    void MakeOwnedWindow(long ownerHandle);


    [RPC]
    void Restore();


    [RPC]
    void SwitchToWindow();


    [RPC]
    int FindMatchingWindowFilterIndex(WindowFilter[] filters);

    [RPC]
    NativeWin32.ProcessIntegrityLevel ProcessIntegrityLevel { get; }
    
    /// <summary>
    /// The default timeout is int.MaxValue milliseconds, 2147483647 ms or about 24.9 days, so a
    /// call without an argument sets no practical limit.
    /// </summary>
    [RPC]
    Task<WindowPingResult> Ping(int timeoutInMilliseconds = int.MaxValue);

    [RPC]
    IDisplay Display { get; }

    [RPC]
    IWindow GetCapturedWindow();

    [RPC]
    void Invalidate();
}
