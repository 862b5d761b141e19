/*
 * Models a two-dimensional point as X and Y, a unit mode and a monitor reference. ToPixels turns
 * it into absolute or relative screen pixels. The referenced monitor supplies the bounds, and with
 * no monitor the union of all monitors is used instead. The result is always in pixel mode with no
 * monitor reference, unless a pixel point with no resolvable monitor is returned unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    public class Unit2D
    {
        public Unit2D()
        {
            UnitMode = UnitMode.Pixel;
        }

        public Unit2D(double x, double y, UnitMode unitMode, MonitorReference monitorReference)
        {
            X = x;
            Y = y;
            UnitMode = unitMode;
            MonitorReference = monitorReference;
        }

        public Unit2D ToPixels(bool relative = false)
        {
            // A screen stays null for None, and also when the monitor index is past the number of
            // connected screens.
            Screen screen = null;
            if (MonitorReference == MonitorReference.Primary)
            {
                screen = Screen.PrimaryScreen;
            }
            else if (MonitorReference != MonitorReference.None)
            {
                int monitorIndex = MonitorReference.ToMonitorIndex();
                if (monitorIndex < Screen.AllScreens.Length)
                {
                    screen = Screen.AllScreens[monitorIndex];
                }
            }
            if (UnitMode == UnitMode.Pixel)
            {
                if (screen == null)
                {
                    // With no screen to offset from, a pixel point is already final and is
                    // returned as the same instance.
                    return this;
                }
                if (relative)
                {
                    return new Unit2D(X, Y, UnitMode.Pixel, MonitorReference.None);
                }
                // Treats X and Y as offsets inside the monitor, so (10, 10) on a monitor whose
                // left edge is at 1920 gives (1930, 10).
                return new Unit2D(X + screen.Bounds.Left, Y + screen.Bounds.Top, UnitMode.Pixel, MonitorReference.None);
            }
            // calc virtual screen ("all monitors" rectangle)
            var minX = int.MaxValue;
            var maxX = int.MinValue;
            var minY = int.MaxValue;
            var maxY = int.MinValue;
            if (screen != null)
            {
                minX = screen.Bounds.Left;
                minY = screen.Bounds.Top;
                maxX = screen.Bounds.Right;
                maxY = screen.Bounds.Bottom;
            }
            else
            {
                // For two 1920x1080 monitors side by side, this gives minX 0, maxX 3840, minY 0
                // and maxY 1080.
                foreach (var monitor in Screen.AllScreens)
                {
                    minX = Math.Min(minX, monitor.Bounds.Left);
                    maxX = Math.Max(maxX, monitor.Bounds.Right);
                    minY = Math.Min(minY, monitor.Bounds.Top);
                    maxY = Math.Max(maxY, monitor.Bounds.Bottom);
                }
            }
            if (relative)
            {
                // Relative mode scales only the size. For example, X = 0.5 across a 3840-wide area
                // gives 1920.
                return new Unit2D((maxX - minX) * X, (maxY - minY) * Y, UnitMode.Pixel, MonitorReference.None);
            }
            // On the area from the previous example, (0.5, 0.5) maps to (1920, 540).
            return new Unit2D(minX + (maxX - minX) * X, minY + (maxY - minY) * Y, UnitMode.Pixel, MonitorReference.None);
        }

        public override string ToString()
        {
            if (UnitMode == UnitMode.Percentage)
            {
                // Percentages are truncated, not rounded, so an X of 0.256 shows as 25%.
                return string.Format("{0}%, {1}% ({2})", (int)(X * 100), (int)(Y * 100), MonitorReference);
            }
            return string.Format("{0}, {1} ({2})", X, Y, MonitorReference);
        }

        public MonitorReference MonitorReference { get; set; }
        public UnitMode UnitMode { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
