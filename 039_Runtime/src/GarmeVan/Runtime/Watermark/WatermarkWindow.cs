/*
 * One always-on-top watermark on a single screen. When shown, it loads an image file from beside
 * the entry executable, sizes itself to the image, draws it through the layered-window base class
 * and pins itself to the bottom-right corner. It moves back to that corner whenever the area
 * changes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Vanara.PInvoke;
using GarmeVan.Modules.Contracts.Areas;

namespace GarmeVan.Runtime.Watermark
{
    public sealed class WatermarkWindow : PerPixelAlphaForm
    {
        private readonly Screen _screen;
        private readonly IArea _area;

        public WatermarkWindow(IArea area, Screen screen)
        {
            _area = area;
            _area.AreaChanged += OnAreaChanged;
            _screen = screen;
            Text = StringTable.aud(-1276462443);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            Shown += OnShown;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            var window_styles = (User32.WindowStylesEx) User32.GetWindowLong(Handle, User32.WindowLongFlags.GWL_EXSTYLE);
            // Adds extended style bits to the existing ones rather than replacing them.
            User32.SetWindowLong(Handle, User32.WindowLongFlags.GWL_EXSTYLE, new IntPtr((int) window_styles | 0x00080000 | 0x00000020 | 0x00000080 | 0x08000000));
        }

        private void OnAreaChanged(IArea area)
        {
            // AreaChanged may be raised off this window's thread, so the move is marshalled onto
            // the window's thread with Invoke.
            this.Invoke(new Action(setToBottomRight));
        }

        private void setToBottomRight()
        {
            var screenBounds = _screen.Bounds;
            // Uses whichever bottom edge is higher on screen, with a 30 px margin: for a 1920x1080
            // screen, an area bottom of 1040 and a 200x100 image, Location becomes (1690, 910).
            var screenBorder = Math.Min(_area.Bounds.Bottom, screenBounds.Bottom);
            var right = screenBounds.Right;
            int screenBottom = screenBorder;

            Location = new Point(right - Size.Width - 30, screenBottom - Size.Height - 30);
        }

        private void OnShown(object sender, EventArgs e)
        {
            TopMost = true;
            using (var watermarkBitmap = new Bitmap(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), StringTable.aud(-1276462432))))
            {
                Size = watermarkBitmap.Size;
                SetBitmap(watermarkBitmap);
            }

            setToBottomRight();
        }
    }
}
