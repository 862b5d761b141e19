/*
 * Declares taskbar control over JSON-RPC. Overall visibility and eleven individual elements each
 * have a bool flag paired with its own change event. Taskbar windows can be minimized and
 * restored, and automatic restoration of minimized windows can be suspended and resumed.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.UI
{
    [RPC("garmeVan.ui.taskbar")]
    public interface ITaskbar
    {
        [RPC]
        bool IsVisible { get; set; }

        /// <summary>
        /// Every event here uses VisibilityChangedEventHandler, so a handler receives only the bool
        /// and not the element that changed. To tell elements apart, subscribe to each event
        /// separately.
        /// </summary>
        [RPC]
        event VisibilityChangedEventHandler VisibilityChanged;

        [RPC]
        bool ShowToggleDesktop { get; set; }

        [RPC]
        event VisibilityChangedEventHandler ShowToggleDesktopVisibilityChanged;

        [RPC]
        bool ShowStartMenu { get; set; }

        [RPC]
        event VisibilityChangedEventHandler StartMenuVisibilityChanged;

        [RPC]
        bool ShowItemsInTaskbar { get; set; }

        [RPC]
        event VisibilityChangedEventHandler ItemsInTaskbarVisibilityChanged;

        [RPC]
        bool ShowClock { get; set; }

        [RPC]
        event VisibilityChangedEventHandler ClockVisibilityChanged;

        [RPC]
        bool ShowAudio { get; set; }

        [RPC]
        event VisibilityChangedEventHandler AudioVisibilityChanged;

        [RPC]
        bool ShowLanguage { get; set; }

        [RPC]
        event VisibilityChangedEventHandler LanguageVisibilityChanged;

        [RPC]
        bool ShowVirtualKeyboard { get; set; }

        [RPC]
        event VisibilityChangedEventHandler VirtualKeyboardVisibilityChanged;

        [RPC]
        bool ShowSessionTime { get; set; }

        [RPC]
        event VisibilityChangedEventHandler SessionTimeVisibilityChanged;

        [RPC]
        bool ShowBattery { get; set; }

        [RPC]
        event VisibilityChangedEventHandler BatteryVisibilityChanged;

        [RPC]
        bool ShowWifi { get; set; }

        [RPC]
        event VisibilityChangedEventHandler WifiVisibilityChanged;

        [RPC]
        bool ShowNotificationIcons { get; set; }

        [RPC]
        event VisibilityChangedEventHandler NotificationIconsVisibilityChanged;

        /// <summary>
        /// MinimizeTaskbarWindows and RestoreMinimizedTaskbarWindows are counterparts, as are
        /// SuspendAutoMinimizedWindowRestoration and UnsuspendAutoMinimizedWindowRestoration below.
        /// </summary>
        [RPC]
        void MinimizeTaskbarWindows();

        [RPC]
        void RestoreMinimizedTaskbarWindows();

        [RPC]
        void SuspendAutoMinimizedWindowRestoration();

        [RPC]
        void UnsuspendAutoMinimizedWindowRestoration();

        /// <summary>
        /// This property is read-only, so callers can observe this state but not assign it; the
        /// suspend and unsuspend calls above are the writable side.
        /// </summary>
        [RPC]
        bool WillRestoreMinimizedWindows { get; }
    }
}
