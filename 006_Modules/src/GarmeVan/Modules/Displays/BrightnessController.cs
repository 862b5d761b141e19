/*
 * Reads and sets monitor brightness through the Win32 physical-monitor API for one HMONITOR. The
 * constructor resolves the physical monitors and the brightness range of the first one, Brightness
 * maps that range onto 0 to 1, and Dispose releases the physical monitor handles. If any step in
 * the constructor fails, SupportsBrightness stays false, so Brightness reads as 1 and ignores
 * writes.
 */
using System;
using Vanara.PInvoke;
using static NativeWin32.NativeMethods;

namespace GarmeVan.Modules.Displays
{
    /// <summary>
    /// Brightness server.
    /// </summary>
    public class BrightnessController : IDisposable
    {
        private NativeWin32.NativeMethods.PHYSICAL_MONITOR[] monitors;
        private readonly IntPtr firstMonitorHandle;
        private readonly uint minBrightness;
        private readonly uint deltaBrightness;
        private uint currentBrightness;

        private readonly uint numberOfMonitors;

        public readonly bool SupportsBrightness;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrightnessController"/> class.
        /// </summary>
        /// <param name="monitorHandle">Monitor handle.</param>
        public BrightnessController(HMONITOR monitorHandle)
        {
            if (!GetNumberOfPhysicalMonitorsFromHMONITOR(monitorHandle.DangerousGetHandle(), out numberOfMonitors))
            {
                return;
            }

            monitors = new NativeWin32.NativeMethods.PHYSICAL_MONITOR[numberOfMonitors];
            if (!GetPhysicalMonitorsFromHMONITOR(monitorHandle.DangerousGetHandle(), numberOfMonitors, monitors))
            {
                return;
            }

            // Only the first physical monitor is read and written, even when the HMONITOR has
            // several.
            firstMonitorHandle = monitors[0].hPhysicalMonitor;
            if (!GetMonitorBrightness(firstMonitorHandle, out minBrightness, out currentBrightness, out var maxBrightness))
            {
                return;
            }

            deltaBrightness = maxBrightness - minBrightness;
            // A range of zero means the monitor reports no adjustable brightness.
            SupportsBrightness = deltaBrightness != 0;
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        /// <value>The brightness.</value>
        /// <description>float from 0 to 1</description>
        public float Brightness
        {
            get
            {
                if (!SupportsBrightness)
                {
                    return 1;
                }
                // Example: with min 10, max 90 and current 50, this gives (50 - 10) / 80 = 0.5.
                return (float)(currentBrightness - minBrightness) / deltaBrightness;
            }
            set
            {
                if (!SupportsBrightness)
                    return;
                var valueToSet = Math.Max(0.0f, Math.Min(1.0f, value));
                // The input is first clamped to 0..1. With min 10 and max 90, a value of 0.25
                // gives 10 + (uint)(80 * 0.25) = 30, and the cast drops any fraction.
                currentBrightness = minBrightness + (uint)(deltaBrightness * valueToSet);
                SetMonitorBrightness(firstMonitorHandle, currentBrightness);
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="BrightnessController"/> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the handles; with disposing false nothing is
            // released.
            if (disposing && numberOfMonitors > 0)
                DestroyPhysicalMonitors(numberOfMonitors, monitors);
        }
    }
}
