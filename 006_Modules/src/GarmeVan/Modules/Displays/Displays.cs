/*
 * Tracks the monitors attached to the desktop as Display objects and exposes them as one set:
 * combined bounds, nearest-display lookup, average and bulk brightness, and power control. The
 * constructor builds the list once by walking display adapters and matching each adapter to its
 * monitors. It then subscribes to display-setting changes and to monitor on/off notifications.
 * Setting changes refresh the existing Display objects and raise ScreenBoundsChanged. On/off
 * reports pass through the single monitorsOn flag, so DisplaysOn and DisplaysOff fire only on a
 * real change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Logger;
using DryIoc;
using JsonRPC;
using GarmeVan.Common.Module;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.Gdi32;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Displays
{
    public class Displays : IDisplays, IDisposable
    {
        /// <summary>
        /// WM_SYSCOMMAND with SC_MONITORPOWER asks Windows to change monitor power, and
        /// HWND_BROADCAST sends it to every top-level window.
        /// </summary>
        private const int HWND_BROADCAST = 0xFFFF;
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;

        private readonly IAreas areaManager;
        private readonly ILogger logger;
        private readonly IMessageHandler messageHandler;

        private readonly List<Display> allDisplays = new List<Display>();

        private DisplayOnOffNotifications displayOnOffNotifications;
        /// <summary>
        /// Starts true, so an initial "on" report counts as no change and raises nothing.
        /// </summary>
        private bool monitorsOn = true;

        public Displays(IAreas areas, IMessageHandler messageHandler, ILogger logger, Container container)
        {
            this.areaManager = areas;
            this.messageHandler = messageHandler;
            this.logger = logger;
            Initialize();
        }

        public IDisplay[] All => allDisplays.ToArray();
        public IDisplay Primary => allDisplays.FirstOrDefault(a => a.IsPrimaryDisplay);


        public event DisplaysOnEventHandler DisplaysOn;
        public event DisplaysOffEventHandler DisplaysOff;
        public event ScreenBoundsChangedEventHandler ScreenBoundsChanged;

        /// <summary>
        /// Smallest rectangle holding every display, from the minimum Left/Top and maximum
        /// Right/Bottom across all bounds. For example, (0,0,1920,1080) and (1920,-200,1280,1024)
        /// give (0,-200,3200,1280).
        /// </summary>
        public Rectangle WholeDesktopBounds
        {
            get
            {
                int left = int.MaxValue;
                int top = int.MaxValue;
                int right = int.MinValue;
                int bottom = int.MinValue;
                foreach (var display in allDisplays)
                {
                    var bounds = display.Bounds;

                    left = Math.Min(left, bounds.Left);
                    right = Math.Max(right, bounds.Right);

                    top = Math.Min(top, bounds.Top);
                    bottom = Math.Max(bottom, bounds.Bottom);
                }

                return new Rectangle(left, top, right - left, bottom - top);
            }
        }

        public Rectangle[] ScreenBounds => allDisplays.Select(d => d.Bounds).ToArray();

        public int FindDisplayIndexNearPoint(int x, int y)
        {
            // Ranks displays by straight-line distance from the point to each rectangle, which is
            // zero when the point is inside; e.g. x=2000 beside a span of 0..1920 gives dx=80.
            // OrderBy is stable, so ties go to the earlier display, and IndexOf returns the first
            // rectangle equal to the winner. With no displays, First throws.
            return Array.IndexOf(ScreenBounds,
                ScreenBounds.OrderBy(a =>
                {
                    var dx = Math.Max(0, Math.Max(a.Left - x, x - a.Right));
                    var dy = Math.Max(0, Math.Max(a.Top - y, y - a.Bottom));

                    return Math.Sqrt(dx * dx + dy * dy);
                }).First());
        }

        public IDisplay FindDisplayNearNordeTrafBounds(Rectangle bounds)
        {
            // Uses the rectangle's centre with integer division; for example, Left 100 and Width
            // 301 give x=250.
            var x = bounds.Left + bounds.Width / 2;
            var y = bounds.Top + bounds.Height / 2;

            return FindDisplayNearPoint(x, y);
        }

        public IDisplay FindDisplayNearPoint(int x, int y)
        {
            var index = FindDisplayIndexNearPoint(x, y);
            if (index >= 0)
            {
                return allDisplays[index];
            }

            return null;
        }

        public float Brightness
        {
            // Plain mean over every display, whatever its CanControlBrightness value.
            get { return allDisplays.Select(a => a.Brightness).Average(); }
            set
            {
                foreach (var display in allDisplays)
                {
                    display.Brightness = value;
                }
            }
        }

        public bool CanControlBrightness => allDisplays.Any(a => a.CanControlBrightness);

        public Unit2D Unit2DToPixels(Unit2D unit2D, bool relative = false)
        {
            return unit2D.ToPixels(relative);
        }

        /// <summary>
        /// lParam 2 requests power off, and SendNotifyMessage returns without waiting for the
        /// broadcast to be handled.
        /// </summary>
        public void SwitchDisplaysOff()
        {
            // https://docs.microsoft.com/en-us/windows/desktop/gdi/turning-off-a-display
            SendNotifyMessage(new IntPtr(HWND_BROADCAST), WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(2));
            // https://en.wikipedia.org/wiki/Display_Data_Channel#Power_Management_signaling
        }

        /// <summary>
        /// Forces the tracked state to off, raising DisplaysOff unless it is already off, without
        /// consulting the notifier.
        /// </summary>
        public void ReportDisplaysOff()
        {
            DisplaysWereOnChanged(false);
        }

        public void SwitchDisplaysOn()
        {
            // Resets the system and display idle timers, broadcasts SC_MONITORPOWER with -1 (power
            // on), then injects a synthetic key event, since input also wakes a sleeping display.
            SetThreadExecutionState(EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_DISPLAY_REQUIRED);
            SendNotifyMessage(new IntPtr(HWND_BROADCAST), WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(-1));
            keybd_event(VK.VK_NONAME, 0, KEYEVENTF.KEYEVENTF_UNICODE, IntPtr.Zero);
        }

        public void Dispose()
        {
            foreach (var display in allDisplays)
            {
                display.Dispose();
            }

            // The event is reached through the type rather than an instance, so the subscription
            // lasts until it is removed here.
            SystemEventsWatcher.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
            displayOnOffNotifications?.Dispose();
            displayOnOffNotifications = null;
        }

        private void Initialize()
        {
            InitializeDisplayList();

            SystemEventsWatcher.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;

            displayOnOffNotifications =
                new DisplayOnOffNotifications();
            displayOnOffNotifications.MonitorOnOfStateChanged += UpdateDisplaysOnStatus;
        }

        private void InitializeDisplayList()
        {
            // Walks adapter indexes from 0 until EnumDisplayDevices fails. Adapters not attached
            // to the desktop are skipped but still advance the index.
            uint displayIndex = 0;
            while (true)
            {
                DISPLAY_DEVICE displayDevice = DISPLAY_DEVICE.Default;
                if (EnumDisplayDevices(null, displayIndex, ref displayDevice, EDD.EDD_GET_DEVICE_INTERFACE_NAME))
                {
                    if (displayDevice.StateFlags.HasFlag(DISPLAY_DEVICE_STATE.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP))
                    {
                        InitializeDisplays(displayDevice);
                    }
                }
                else
                {
                    break;
                }

                displayIndex++;
            }
        }

        private void InitializeDisplays(DISPLAY_DEVICE device)
        {
            // Opens one DC per adapter and shares it with every Display created for it. If no
            // monitor matches, the DC is disposed below; otherwise it stays open with those
            // Display objects.
            var dc = CreateDC(device.DeviceName, device.DeviceName);
            bool foundDevice = false;
            // Keeps every monitor whose GDI device name equals the adapter's, and returning true
            // continues the enumeration. Each new Display gets the current list count, so indexes
            // follow list order.
            EnumDisplayMonitors(HDC.NULL, null, (HMONITOR monitor, HDC deviceContext, PRECT rect, IntPtr data) =>
            {
                MONITORINFOEX monitorInfo = new MONITORINFOEX();
                monitorInfo.cbSize = (uint) Marshal.SizeOf(typeof(MONITORINFOEX));
                if (GetMonitorInfo(monitor, ref monitorInfo))
                {
                    if (monitorInfo.szDevice == device.DeviceName)
                    {
                        foundDevice = true;
                        Display display = new Display(monitor, dc, areaManager, allDisplays.Count);
                        allDisplays.Add(display);
                    }
                }

                return true;
            }, IntPtr.Zero);
            if (!foundDevice)
            {
                dc.Dispose();
            }
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only refreshes existing Display objects; the list is not rebuilt, so monitors added
            // after construction are not picked up.
            foreach (var display in allDisplays)
            {
                display.Update();
            }

            // Raised on a thread-pool thread after the updates, so this handler returns without
            // waiting for subscribers.
            Task.Run(OnScreenBoundsChanged);
        }

        private void DisplaysWereOnChanged()
        {
            var areOn = displayOnOffNotifications.IsAtLeastOneMonitorOn;
            DisplaysWereOnChanged(areOn);
        }

        private void DisplaysWereOnChanged(bool areOn)
        {
            // Repeated reports of the same state are dropped, so each event fires once per
            // transition.
            if (monitorsOn == areOn)
            {
                return;
            }

            monitorsOn = areOn;
            if (monitorsOn)
            {
                logger.Info("Displays on", StringResolver.GetString(-1889602374), LogType.DisplaysOn, null);
                DisplaysOn?.Invoke();
            }
            else
            {
                logger.Info("Displays off", StringResolver.GetString(-1889602374), LogType.DisplaysOff, null);
                DisplaysOff?.Invoke();
            }
        }

        private void UpdateDisplaysOnStatus()
        {
            DisplaysWereOnChanged();
        }

        private void OnScreenBoundsChanged()
        {
            ScreenBoundsChanged?.Invoke();
        }
    }
}
