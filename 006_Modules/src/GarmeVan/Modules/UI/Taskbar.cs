/*
 * Holds the visibility switches of the GarmeVan taskbar and its parts, raising a matching event
 * only when a value actually changes, and minimizes and restores other taskbar windows.
 * MinimizeTaskbarWindows records the windows it minimizes in minimizedWindows, and
 * RestoreMinimizedTaskbarWindows or Dispose brings that recorded set back. A separate nesting
 * counter, moved by the Suspend and Unsuspend methods, decides whether RestoreWindow is attached
 * to the MovedOrResized event. While that counter is positive, the configuration flag is on and
 * the taskbar is hidden, minimized taskbar windows outside the recorded set are restored again.
 * syncRoot guards the counter, the recorded set and that subscription, while the visibility
 * properties and events take no lock.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Linq;

namespace GarmeVan.Modules.UI
{
    /// <summary>
    /// Implements the <see cref="ITaskbar" /> interface.
    /// </summary>
    public class Taskbar : ITaskbar, IDisposable
    {
        /// <summary>
        /// The ForceWindowVisibilityWhenHidden flag is read through this object on every check
        /// instead of being copied at construction.
        /// </summary>
        private readonly GarmeVanConfig config;

        /// <summary>
        /// Supplies the taskbar window list and the MovedOrResized event that RestoreWindow is
        /// attached to while automatic restoration is active.
        /// </summary>
        private readonly IWindows windows;

        /// <summary>
        /// Guards restorationCounter, minimizedWindows and the MovedOrResized subscription, so
        /// minimizing, restoring and counter changes on different threads do not interleave.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Read once when the instance is created; when true, GetMinimizableTaskbarWindows applies
        /// an extra exclusion by window title and module path.
        /// </summary>
        private readonly bool isBeta = Common.Configuration.RegistryAccess.IsBeta;

        /// <summary>
        /// Besides backing IsVisible, this is consulted by RestoreAllWindows and RestoreWindow,
        /// which do nothing while the taskbar is shown.
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Nesting counter for automatic restoration: Unsuspend increments it, Suspend decrements
        /// it, Dispose resets it, and restoration runs only while it is above zero. It can drop
        /// below zero, and then more Unsuspend calls are needed before it reaches one again.
        /// </summary>
        private int restorationCounter;

        /// <summary>
        /// Each show field backs the property of the same name and starts false until a caller sets
        /// it.
        /// </summary>
        private bool showAudio;

        private bool showBattery;

        private bool showClock;

        private bool showLanguage;

        private bool showSessionTime;

        private bool showStartMenu;

        private bool showItemsInTaskbar;

        private bool showToggleDesktop;

        private bool showVirtualKeyboard;

        private bool showWifi;

        private bool showNotificationIcons;

        /// <summary>
        /// Windows this instance minimized and must bring back; starts empty, and each update
        /// assigns a new array instead of editing the old one.
        /// </summary>
        private IWindow[] minimizedWindows = Array.Empty<IWindow>();

        /// <summary>
        /// Backing list for VisibilityChanged; null while no handler is attached, which is why
        /// raising it uses a null-conditional call.
        /// </summary>
        private VisibilityChangedEventHandler visibilityChanged;

        /// <summary>
        /// Each of these delegate fields backs the event of the matching name and is changed only
        /// through that event's compare-and-swap accessors.
        /// </summary>
        private VisibilityChangedEventHandler startMenuVisibilityChanged;

        private VisibilityChangedEventHandler itemsInTaskbarVisibilityChanged;

        private VisibilityChangedEventHandler clockVisibilityChanged;

        private VisibilityChangedEventHandler audioVisibilityChanged;

        private VisibilityChangedEventHandler languageVisibilityChanged;

        private VisibilityChangedEventHandler virtualKeyboardVisibilityChanged;

        private VisibilityChangedEventHandler sessionTimeVisibilityChanged;

        private VisibilityChangedEventHandler showToggleDesktopVisibilityChanged;

        private VisibilityChangedEventHandler batteryVisibilityChanged;

        private VisibilityChangedEventHandler wifiVisibilityChanged;

        private VisibilityChangedEventHandler notificationIconsVisibilityChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Taskbar" /> class.
        /// </summary>
        /// <param name="windows">The windows API.</param>
        /// <param name="config">The configuration.</param>
        public Taskbar(IWindows windows, GarmeVanConfig config)
        {
            // Neither argument is checked for null; a null value would only surface later, when
            // windows are listed or the configuration is read.
            this.windows = windows;
            this.config = config;
        }

        /// <summary>
        /// Cleans up.
        /// </summary>
        public void Dispose()
        {
            // RestoreWindow is detached and the counter is set to zero, so even an invocation
            // already in flight returns at its counter guard, and WillRestoreMinimizedWindows
            // reports false from then on.
            lock (syncRoot)
            {
                windows.MovedOrResized -= RestoreWindow;
                restorationCounter = 0;
            }

            // Runs after the lock is released because RestoreMinimizedTaskbarWindows takes the
            // same lock itself. It clears the record, so a second Dispose restores nothing.
            RestoreMinimizedTaskbarWindows();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the GarmeVan taskbar is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                // Setting the current value is ignored, so handlers see only real transitions; for
                // example, setting true twice raises the event once.
                if (isVisible == value)
                {
                    return;
                }

                // The field is written before the event fires, so handlers reading IsVisible see
                // the new value; handlers run synchronously on the setter's thread. Becoming
                // hidden does not itself restore windows: RestoreAllWindows runs only from
                // Unsuspend, and RestoreWindow only on a move or resize.
                isVisible = value;
                visibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="IsVisible" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler VisibilityChanged
        {
            add
            {
                // Lock-free subscribe: take a snapshot of the list, build a new list with the
                // handler added, and publish it only if no other thread replaced the list in the
                // meantime.
                VisibilityChangedEventHandler current = visibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    // Delegate.Combine with a null list returns the handler itself, so the first
                    // subscriber needs no special case.
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    // CompareExchange stores updated only if the field still holds expected, and
                    // it returns the value that was there. A different result means another thread
                    // changed the list, so the loop recombines from that newer value instead of
                    // losing either handler.
                    current = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Same retry loop for unsubscribing, which keeps concurrent adds and removes from
                // overwriting each other.
                VisibilityChangedEventHandler current = visibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    // Delegate.Remove drops the last occurrence of the handler and returns null
                    // when it was the only one; removing a handler that was never added leaves the
                    // list as it was.
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref visibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Windows start menu is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowStartMenu
        {
            get
            {
                return showStartMenu;
            }

            set
            {
                // Same change-only rule as IsVisible; StartMenuVisibilityChanged receives the new
                // value.
                if (showStartMenu == value)
                {
                    return;
                }

                showStartMenu = value;
                startMenuVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowStartMenu" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler StartMenuVisibilityChanged
        {
            add
            {
                // Same compare-and-swap subscription as VisibilityChanged, applied to
                // startMenuVisibilityChanged.
                VisibilityChangedEventHandler current = startMenuVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref startMenuVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Unsubscribes with the same retry loop on startMenuVisibilityChanged.
                VisibilityChangedEventHandler current = startMenuVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref startMenuVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the taskbar window list is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowItemsInTaskbar
        {
            get
            {
                return showItemsInTaskbar;
            }

            set
            {
                // Repeating the current value raises nothing; otherwise
                // ItemsInTaskbarVisibilityChanged gets the new value after the field is updated.
                if (showItemsInTaskbar == value)
                {
                    return;
                }

                showItemsInTaskbar = value;
                itemsInTaskbarVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowItemsInTaskbar" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler ItemsInTaskbarVisibilityChanged
        {
            add
            {
                // Compare-and-swap subscription on itemsInTaskbarVisibilityChanged, retried
                // whenever another thread changed the list first.
                VisibilityChangedEventHandler current = itemsInTaskbarVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref itemsInTaskbarVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Matching removal loop for itemsInTaskbarVisibilityChanged.
                VisibilityChangedEventHandler current = itemsInTaskbarVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref itemsInTaskbarVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the taskbar clock is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowClock
        {
            get
            {
                return showClock;
            }

            set
            {
                // Change-only setter; ClockVisibilityChanged fires after the field holds the new
                // value.
                if (showClock == value)
                {
                    return;
                }

                showClock = value;
                clockVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowClock" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler ClockVisibilityChanged
        {
            add
            {
                // Lock-free add on clockVisibilityChanged, same pattern as VisibilityChanged.
                VisibilityChangedEventHandler current = clockVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref clockVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Lock-free remove on clockVisibilityChanged.
                VisibilityChangedEventHandler current = clockVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref clockVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the audio button is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowAudio
        {
            get
            {
                return showAudio;
            }

            set
            {
                // Change-only setter feeding AudioVisibilityChanged.
                if (showAudio == value)
                {
                    return;
                }

                showAudio = value;
                audioVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowAudio" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler AudioVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on audioVisibilityChanged.
                VisibilityChangedEventHandler current = audioVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref audioVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on audioVisibilityChanged.
                VisibilityChangedEventHandler current = audioVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref audioVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the language button is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowLanguage
        {
            get
            {
                return showLanguage;
            }

            set
            {
                // Change-only setter feeding LanguageVisibilityChanged.
                if (showLanguage == value)
                {
                    return;
                }

                showLanguage = value;
                languageVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowLanguage" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler LanguageVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on languageVisibilityChanged.
                VisibilityChangedEventHandler current = languageVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref languageVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on languageVisibilityChanged.
                VisibilityChangedEventHandler current = languageVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref languageVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the virtual keyboard button is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowVirtualKeyboard
        {
            get
            {
                return showVirtualKeyboard;
            }

            set
            {
                // Change-only setter feeding VirtualKeyboardVisibilityChanged.
                if (showVirtualKeyboard == value)
                {
                    return;
                }

                showVirtualKeyboard = value;
                virtualKeyboardVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowVirtualKeyboard" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler VirtualKeyboardVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on virtualKeyboardVisibilityChanged.
                VisibilityChangedEventHandler current = virtualKeyboardVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref virtualKeyboardVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on virtualKeyboardVisibilityChanged.
                VisibilityChangedEventHandler current = virtualKeyboardVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref virtualKeyboardVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the session time can be shown.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowSessionTime
        {
            get
            {
                return showSessionTime;
            }

            set
            {
                // Change-only setter feeding SessionTimeVisibilityChanged.
                if (showSessionTime == value)
                {
                    return;
                }

                showSessionTime = value;
                sessionTimeVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowSessionTime" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler SessionTimeVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on sessionTimeVisibilityChanged.
                VisibilityChangedEventHandler current = sessionTimeVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref sessionTimeVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on sessionTimeVisibilityChanged.
                VisibilityChangedEventHandler current = sessionTimeVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref sessionTimeVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the "Show the desktop" button is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowToggleDesktop
        {
            get
            {
                return showToggleDesktop;
            }

            set
            {
                // Change-only setter; the field and the event it raises are named
                // showToggleDesktopVisibilityChanged and ShowToggleDesktopVisibilityChanged.
                if (showToggleDesktop == value)
                {
                    return;
                }

                showToggleDesktop = value;
                showToggleDesktopVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowToggleDesktop" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler ShowToggleDesktopVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on showToggleDesktopVisibilityChanged.
                VisibilityChangedEventHandler current = showToggleDesktopVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref showToggleDesktopVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on showToggleDesktopVisibilityChanged.
                VisibilityChangedEventHandler current = showToggleDesktopVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref showToggleDesktopVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the battery indicator is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowBattery
        {
            get
            {
                return showBattery;
            }

            set
            {
                // Change-only setter feeding BatteryVisibilityChanged.
                if (showBattery == value)
                {
                    return;
                }

                showBattery = value;
                batteryVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowBattery" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler BatteryVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on batteryVisibilityChanged.
                VisibilityChangedEventHandler current = batteryVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref batteryVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on batteryVisibilityChanged.
                VisibilityChangedEventHandler current = batteryVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref batteryVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the wlan indicator is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowWifi
        {
            get
            {
                return showWifi;
            }

            set
            {
                // Change-only setter feeding WifiVisibilityChanged.
                if (showWifi == value)
                {
                    return;
                }

                showWifi = value;
                wifiVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowWifi" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler WifiVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on wifiVisibilityChanged.
                VisibilityChangedEventHandler current = wifiVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref wifiVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on wifiVisibilityChanged.
                VisibilityChangedEventHandler current = wifiVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref wifiVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the notification area icons can be shown.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool ShowNotificationIcons
        {
            get
            {
                return showNotificationIcons;
            }

            set
            {
                // Change-only setter feeding NotificationIconsVisibilityChanged.
                if (showNotificationIcons == value)
                {
                    return;
                }

                showNotificationIcons = value;
                notificationIconsVisibilityChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Occurs when <see cref="ShowNotificationIcons" /> changed.
        /// </summary>
        public event VisibilityChangedEventHandler NotificationIconsVisibilityChanged
        {
            add
            {
                // Compare-and-swap add on notificationIconsVisibilityChanged.
                VisibilityChangedEventHandler current = notificationIconsVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref notificationIconsVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }

            remove
            {
                // Compare-and-swap remove on notificationIconsVisibilityChanged.
                VisibilityChangedEventHandler current = notificationIconsVisibilityChanged;
                VisibilityChangedEventHandler expected;
                do
                {
                    expected = current;
                    VisibilityChangedEventHandler updated = (VisibilityChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref notificationIconsVisibilityChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Minimizes all windows not registered to be kept alive in the background.
        /// </summary>
        public void MinimizeTaskbarWindows()
        {
            // Holding the lock keeps RestoreMinimizedTaskbarWindows and Dispose from clearing the
            // record while it is being rebuilt and walked.
            lock (syncRoot)
            {
                // The filter is evaluated lazily here, inside the lock. Union lists the newly
                // found windows first and then appends earlier recorded ones not already present,
                // so for example a record of {A} and minimizable {B, C} become {B, C, A}. The
                // merge is needed because A, already minimized, no longer passes the filter.
                minimizedWindows = GetMinimizableTaskbarWindows().Union(minimizedWindows).ToArray();
                // Every recorded window is minimized again, including ones from earlier calls that
                // have been restored since.
                foreach (IWindow window in minimizedWindows)
                {
                    // A failure on one window is swallowed so the rest are still minimized, and
                    // that window stays in the record.
                    try
                    {
                        window.IsMinimized = true;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Restores all minimized windows that are registered to be kept alive in the background.
        /// </summary>
        public void RestoreMinimizedTaskbarWindows()
        {
            lock (syncRoot)
            {
                // Unminimizes every recorded window; a window that throws is skipped.
                foreach (IWindow window in minimizedWindows)
                {
                    try
                    {
                        window.IsMinimized = false;
                    }
                    catch
                    {
                    }
                }

                // Cleared even when some restores failed, so those windows are not retried and a
                // repeated call does nothing.
                minimizedWindows = Array.Empty<IWindow>();
            }
        }

        /// <summary>
        /// Suspends the automated restoration of windows that GarmeVan has minimized for parts of the user interface like the start menu.
        /// </summary>
        /// <remarks>This method is cumulative. The windows will only be restored after calling <see cref="UnsuspendAutoMinimizedWindowRestoration" /> the same amount of times as <see cref="SuspendAutoMinimizedWindowRestoration" />.</remarks>
        public void SuspendAutoMinimizedWindowRestoration()
        {
            lock (syncRoot)
            {
                // The pre-decrement always happens, even when the configuration flag is off, and
                // only the step from 1 to 0 detaches RestoreWindow. For example, at 2 a call
                // leaves 1 and restoration stays active.
                if (--restorationCounter == 0 && config.Ui.Taskbar.ForceWindowVisibilityWhenHidden)
                {
                    // Once detached, moving or resizing a window no longer triggers a restoration
                    // check.
                    windows.MovedOrResized -= RestoreWindow;
                }
            }
        }

        /// <summary>
        /// Resumes the automated restoration of windows that GarmeVan has minimized for parts of the user interface like the start menu.
        /// </summary>
        /// <remarks>This method is cumulative. The windows will only be restored after calling <see cref="UnsuspendAutoMinimizedWindowRestoration" /> the same amount of times as <see cref="SuspendAutoMinimizedWindowRestoration" />.</remarks>
        public void UnsuspendAutoMinimizedWindowRestoration()
        {
            lock (syncRoot)
            {
                // Only the step from 0 to 1 attaches RestoreWindow, so nested calls never
                // subscribe it twice; starting from -1, a call only brings the counter to 0 and
                // nothing is attached.
                if (++restorationCounter == 1 && config.Ui.Taskbar.ForceWindowVisibilityWhenHidden)
                {
                    windows.MovedOrResized += RestoreWindow;
                    // Catches windows minimized while restoration was inactive, since the handler
                    // only sees windows that move or resize afterward. It runs after the counter
                    // is already 1, so RestoreAllWindows passes its own counter check.
                    RestoreAllWindows();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether minimized windows will be restored to visibility if required.
        /// </summary>
        public bool WillRestoreMinimizedWindows
        {
            get
            {
                lock (syncRoot)
                {
                    // Mirrors the guards of RestoreAllWindows and RestoreWindow except isVisible,
                    // so true here still means nothing is restored while the taskbar is shown.
                    return restorationCounter > 0 && config.Ui.Taskbar.ForceWindowVisibilityWhenHidden;
                }
            }
        }

        /// <summary>
        /// Returns a deferred query: the window list is read and filtered only when the caller
        /// enumerates it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IWindow> GetMinimizableTaskbarWindows()
        {
            return windows.AllTaskbarWindows.Where(a =>
            {
                try
                {
                    // A window qualifies only if it is not marked to stay in the background,
                    // carries the resolved tag or is visible, is not already minimized, has a
                    // non-empty rectangle and has no owner.
                    bool minimizable = !a.KeepInBackground && (a.Tag == StringResolver.GetString(-1889641330) || a.IsVisible) && !a.IsMinimized && !a.Rectangle.IsEmpty && a.Owner == null;
                    // When isBeta is true, a window whose title starts with one resolved string
                    // and whose module path ends with another is left alone. The short-circuit
                    // reads Title and ModulePath only for windows that already qualify.
                    if (isBeta && minimizable && a.Title.StartsWith(StringResolver.GetString(-1889641234)) && a.ModulePath.EndsWith(StringResolver.GetString(-1889641226)))
                    {
                        minimizable = false;
                    }

                    return minimizable;
                }
                catch
                {
                    // An exception while reading a window's properties excludes only that window
                    // instead of aborting the whole enumeration.
                    return false;
                }
            });
        }

        private void RestoreAllWindows()
        {
            // Same conditions as RestoreWindow, checked once up front so the loop is skipped
            // entirely when restoration is inactive or the taskbar is shown.
            if (restorationCounter <= 0 || isVisible || !config.Ui.Taskbar.ForceWindowVisibilityWhenHidden)
            {
                return;
            }

            // Each window still goes through RestoreWindow, which skips recorded windows and ones
            // that are not minimized.
            foreach (IWindow window in windows.AllTaskbarWindows)
            {
                RestoreWindow(window);
            }
        }

        private void RestoreWindow(IWindow window)
        {
            // Windows in minimizedWindows are skipped because this instance minimized them on
            // purpose; they come back only through RestoreMinimizedTaskbarWindows. When invoked by
            // MovedOrResized, this method runs without taking syncRoot.
            if (isVisible || restorationCounter <= 0 || !config.Ui.Taskbar.ForceWindowVisibilityWhenHidden || Enumerable.Contains(minimizedWindows, window))
            {
                return;
            }

            try
            {
                // Restores only taskbar windows that are minimized and carry the resolved tag or
                // are visible, the same visibility test used when choosing windows to minimize.
                if (window.IsTaskbarWindow && window.IsMinimized && (window.Tag == StringResolver.GetString(-1889641330) || window.IsVisible))
                {
                    window.IsMinimized = false;
                    // After unminimizing, the window is also raised above the others.
                    window.BringToTop();
                }
            }
            catch
            {
            }
        }
    }
}
