/*
 * Wraps one monitor for the RPC layer. The constructor reads DPI from the device context, fills
 * the name, bounds and primary flag through Update, registers an area covering the monitor, and
 * builds both a hardware brightness controller and a gamma-ramp controller. Brightness uses the
 * hardware path when the monitor supports it and the gamma ramp otherwise. Update can be called
 * again to refresh the position, name and primary flag, while WorkAreaBounds queries the monitor
 * on every read.
 */
using System.Runtime.InteropServices;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Displays;
using Vanara.PInvoke;
using static Vanara.PInvoke.Gdi32;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Modules.Displays
{
    /// <summary>
    /// Display object
    /// </summary>
    public class Display : RPCLifeTimeAwareInstance, IDisplay
    {
        private readonly HMONITOR Handle;
        private readonly SafeHDC Dc;
        private readonly BrightnessController BrightnessController;
        private readonly GammaRampController GammaRampController;

        /// <summary>
        /// the index of the monitor
        /// </summary>
        /// <remarks>
        /// This index will be correct as long as the monitore will be used in the same order like they are enumerated inside GarmeVan
        /// Windows itself enumerates them in another order
        /// </remarks>
        private readonly int index;
        /// <summary>
        /// Name, bounds and the primary flag are refreshed by Update; the other fields are fixed at
        /// construction.
        /// </summary>
        private string name;
        private Rectangle bounds;
        private readonly IArea area;
        private bool primary;
        private readonly int dpiX;
        private readonly int dpiY;

        public string Name
        {
            get => name;
            private set => name = value;
        }

        public Rectangle Bounds
        {
            get => bounds;
            private set => bounds = value;
        }

        public IArea Area
        {
            get { return area; }
        }

        public bool IsPrimaryDisplay
        {
            get { return primary; }
            private set { primary = value; }
        }

        public int Index
        {
            get => index;
        }

        public int DpiX
        {
            get { return dpiX; }
        }

        public int DpiY
        {
            get { return dpiY; }
        }

        public float ScaleFactorX
        {
            // Scale relative to 96 DPI, so 144 DPI gives 1.5.
            get { return DpiX / 96.0f; }
        }

        public float ScaleFactorY
        {
            get { return DpiY / 96.0f; }
        }

        public float Brightness
        {
            get
            {
                // Without hardware brightness support, GammaRampController handles both reading
                // and writing the value instead.
                if (!BrightnessController.SupportsBrightness)
                {
                    return GammaRampController.GetBrightness();
                }
                return BrightnessController.Brightness;
            }
            set
            {
                if (!BrightnessController.SupportsBrightness)
                {
                    GammaRampController.SetBrightness(value);
                    return;
                }

                BrightnessController.Brightness = value;
            }
        }

        /// <summary>
        /// Reports hardware support only; when this is false, Brightness still accepts values
        /// through the gamma fallback.
        /// </summary>
        public bool CanControlBrightness
        {
            get
            {
                return this.BrightnessController.SupportsBrightness;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Display"/> class.
        /// </summary>
        /// <param name="hMonitor">Monitor.</param>
        /// <param name="dc">Device context.</param>
        public Display(HMONITOR hMonitor, HDC dc, IAreas areas, int index)
        {
            Handle = hMonitor;
            Dc = new SafeHDC(dc.DangerousGetHandle());

            dpiX = GetDeviceCaps(dc, DeviceCap.LOGPIXELSX);
            // A DPI of zero from GetDeviceCaps falls back to 96, which gives a scale factor of 1.
            if (DpiX == 0)
            {
                dpiX = 96;
            }

            dpiY = GetDeviceCaps(dc, DeviceCap.LOGPIXELSY);
            if (DpiY == 0)
            {
                dpiY = 96;
            }

            this.index = index;
            // Update must run before the area config below, because IsPrimaryDisplay decides
            // whether the primary-monitor alias is added.
            Update();

            // The monitor reference is the enum value that lies index steps after Screen1; for
            // example, index 2 gives Screen1 + 2.
            var monitorConfig = (MonitorReference) (((int) MonitorReference.Screen1) + index);
            // The area runs from pixel 0,0 to percentage 1,1 of this monitor, so it spans the
            // whole screen.
            var areaConfig = new AreaConfig
            {
                Name = $"Monitor {index}",
                AreaType = AreaType.Normal,
                RawArea = new RawArea
                {
                    TopLeft = new Unit2D
                    {
                        UnitMode = UnitMode.Pixel,
                        MonitorReference = monitorConfig,
                        X = 0,
                        Y = 0,
                    },
                    BottomRight = new Unit2D
                    {
                        UnitMode = UnitMode.Percentage,
                        MonitorReference = monitorConfig,
                        X = 1,
                        Y = 1,
                    }
                }
            };

            if (IsPrimaryDisplay)
            {
                areaConfig.Aliases = new []{KnownAreaNames.PrimaryMonitor};
            }
            area = areas.CreateAreaWithConfig(areaConfig);

            // Both controllers are always created, and Brightness chooses between them on each
            // access.
            BrightnessController = new BrightnessController(Handle);
            GammaRampController = new GammaRampController(dc);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Display"/> object.
        /// </summary>
        public override void Dispose()
        {
            // The device context and the physical monitor handles are released before the base RPC
            // instance is disposed.
            Dc.Dispose();
            BrightnessController.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Update display information
        /// </summary>
        public void Update()
        {
            var monitorInfo = new MONITORINFOEX {cbSize = (uint) Marshal.SizeOf<MONITORINFOEX>()};
            // If the query fails, the previous name, bounds and primary flag are kept.
            if (!GetMonitorInfo(Handle, ref monitorInfo))
            {
                return;
            }

            // Bit 1 of dwFlags marks the primary monitor.
            IsPrimaryDisplay = ((int) monitorInfo.dwFlags & 1) == 1; // MONITORINFOF_PRIMARY
            Bounds = new Rectangle(monitorInfo.rcMonitor.X, monitorInfo.rcMonitor.Y, monitorInfo.rcMonitor.Width, monitorInfo.rcMonitor.Height);
            Name = monitorInfo.szDevice;
        }

        public Rectangle WorkAreaBounds
        {
            get
            {
                var monitorInfo = new MONITORINFOEX {cbSize = (uint) Marshal.SizeOf<MONITORINFOEX>()};
                if (!GetMonitorInfo(Handle, ref monitorInfo))
                {
                    // If the query fails, an empty rectangle at 0,0 is returned.
                    return new Rectangle();
                }

                return new Rectangle(monitorInfo.rcWork.X, monitorInfo.rcWork.Y, monitorInfo.rcWork.Width, monitorInfo.rcWork.Height);
            }
        }
    }
}
