/*
 * Keeps the system work area of each monitor in step with this area's bounds. The constructor
 * records every screen's starting working area, hooks AreaChanged and creates an AppBar through a
 * utility dispatcher. When the area changes, each monitor's work area is set to its overlap with
 * the area, and qualifying maximized windows are moved to fit. When the AppBar reports a move or
 * resize, the areas are refreshed only if a screen's working area no longer matches. Dispose
 * writes the recorded working areas back.
 */
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Modules.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Vanara.InteropServices;
using Vanara.PInvoke;
using Rectangle = System.Drawing.Rectangle;

namespace GarmeVan.Modules.Areas
{
    /// <summary>
    /// Manages a work area of the total screen area.
    /// </summary>
    public class WorkArea : Area, IWorkArea
    {
        /// <summary>
        /// Working area of each screen keyed by device name, taken before this class changes
        /// anything, so Dispose can restore it.
        /// </summary>
        private readonly Dictionary<string, RECT> initialWorkAreas = new Dictionary<string, RECT>();
        private readonly SharedDispatcher dispatcher;
        private readonly IWindows windows;
        private AppBar appBar;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkArea"/> class.
        /// </summary>
        public WorkArea(Areas areas, AreaConfig config, IWindows windows) : base(areas, config)
        {
            this.windows = windows;
            foreach (var screen in Screen.AllScreens)
            {
                this.initialWorkAreas.Add(screen.DeviceName, screen.WorkingArea);
            }
            this.AreaChanged += this.WorkArea_AreaChanged;
            this.dispatcher = KnownSharedDispatchers.Utility(Strings.UtilityDispatcherDescription);
            // The AppBar and its event hookup are created inside the dispatcher's Invoke rather
            // than on the calling thread.
            this.dispatcher.Invoke(() =>
            {
                this.appBar = new AppBar();
                this.appBar.AppBarPositionOrSizeChanged += this.AppBar_AppBarPositionOrSizeChanged;
            }, Strings.ActionInitializeToplevelAppBar, Strings.ReasonInitializeToplevelAppBar, Strings.UtilityDispatcherDescription, 40);
        }
        /// <summary>
        /// Checks whether each screen's working area still equals the value WorkArea_AreaChanged
        /// would set. The loop stops at the first mismatch, and the areas are refreshed only then,
        /// so a matching layout causes no work.
        /// </summary>
        private void AppBar_AppBarPositionOrSizeChanged()
        {
            var bounds = new Rectangle(this.Bounds.Left, this.Bounds.Top, this.Bounds.Width, this.Bounds.Height);
            bool recalcWorkAreas = false;
            foreach (var screen in Screen.AllScreens)
            {
                // A screen the area does not overlap gives an empty intersection, so the whole
                // screen bounds are expected instead.
                var intersection = screen.Bounds;
                intersection.Intersect(bounds);
                if (intersection.Width == 0 || intersection.Height == 0)
                {
                    intersection = screen.Bounds;
                }
                if (screen.WorkingArea != intersection)
                {
                    recalcWorkAreas = true;
                    break;
                }
            }

            if (recalcWorkAreas)
            {
                this.areas.RefreshAreas();
            }
        }

        /// <summary>
        /// WM_SETTINGCHANGE carries the changed SPI action in wParam, and 0x2F is the value of
        /// SPI_SETWORKAREA.
        /// </summary>
        private const int SetWorkAreaParameterForAllMonitors = 0x2F;

        public event WorkAreaChangedEventHandler WorkAreaChanged;

        private void WorkArea_AreaChanged(IArea area)
        {
            var bounds = new Rectangle(this.Bounds.Left, this.Bounds.Top, this.Bounds.Width, this.Bounds.Height);
            // The window list is read into an array once, so every screen checks the same visible,
            // maximized, top-level, non-empty windows that allow work area changes.
            var toplevelAllowWorkAreaChangesWindows = this.windows.All
                .Where(window => window.AllowWorkAreaChanges && window.IsVisible && !window.ClientRectangle.IsEmpty && window.IsMaximized && window.Parent == null).ToArray();
            foreach (var screen in Screen.AllScreens)
            {
                // Example: screen 0,0,1920,1080 and area 0,0,1920,1040 give a 1920x1040 work area.
                // A second screen at 1920,0 does not overlap the area, so its work area becomes
                // its full bounds.
                var intersection = screen.Bounds;
                intersection.Intersect(bounds);
                if (intersection.Width == 0 || intersection.Height == 0)
                {
                    intersection = screen.Bounds;
                }

                var rect = (RECT)intersection;

                using (var lpRect = Vanara.InteropServices.SafeHGlobalHandle.CreateFromStructure(ref rect))
                {
                    User32.SystemParametersInfo(User32.SPI.SPI_SETWORKAREA, 0, (IntPtr)lpRect, 0);
                }

                // Resize already open windows
                foreach (var itWin in toplevelAllowWorkAreaChangesWindows)
                {
                    // A window is resized only when its client rectangle lies entirely inside this
                    // screen's bounds. A window spanning two screens is left as it is.
                    if (screen.Bounds.Contains(itWin.ClientRectangle))
                    {
                        WindowRestrictor.SetWindowRectWithoutShadowBorder(itWin.Hwnd, intersection);

                        User32.SendNotifyMessage(itWin.Hwnd, (uint)User32.WindowMessage.WM_SETTINGCHANGE, (IntPtr)SetWorkAreaParameterForAllMonitors, (IntPtr)0);
                    }
                }
            }
            // Raised once, after every screen and window has been handled.
            this.WorkAreaChanged?.Invoke();
        }

        public override void Dispose()
        {
            lock (this)
            {
                if (this.disposed)
                {
                    return;
                }
                base.Dispose();
                this.appBar.Dispose();
                this.dispatcher.Dispose();

                // Each recorded working area is written back to the system, undoing the changes
                // made while the area was active.
                foreach (var workAreaItem in this.initialWorkAreas)
                {
                    var workArea = workAreaItem.Value;
                    User32.SystemParametersInfo(User32.SPI.SPI_SETWORKAREA, ref workArea, false, true);
                }
            }
        }
    }
}
