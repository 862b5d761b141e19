/*
 * A borderless window whose whole appearance comes from a 32-bit ARGB bitmap, drawn with per-pixel
 * transparency through the Win32 layered-window API. CreateParams marks the window as layered when
 * it is created, which UpdateLayeredWindow requires. SetBitmap then copies the bitmap into a
 * memory device context and pushes it to the screen at the form's current position.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Runtime.Watermark
{
    public class PerPixelAlphaForm : Form
    {
        public PerPixelAlphaForm()
        {
            Text = StringTable.aud(-1276462622);
            FormBorderStyle = FormBorderStyle.None;
        }

        public const byte AC_SRC_OVER = 0x00;
        public const byte AC_SRC_ALPHA = 0x01;

        public void SetBitmap(Bitmap bitmap)
        {
            SetBitmap(bitmap, 255);
        }

        public void SetBitmap(Bitmap bitmap, byte opacity)
        {
            // UpdateLayeredWindow with AC_SRC_ALPHA reads each pixel's alpha channel, so only
            // 32bpp ARGB bitmaps are accepted; any other format throws before a GDI handle is
            // created.
            if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
            {
                throw new ApplicationException(StringTable.aud(-1276462694));
            }

            IntPtr hBitmap = IntPtr.Zero;
            var oldBitmap = HGDIOBJ.NULL;
            var screenHdc = User32.GetDC(HWND.NULL);
            var memoryHdc = Gdi32.CreateCompatibleDC();
            try
            {
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBitmap = Gdi32.SelectObject(memoryHdc, hBitmap);
                var size = new SIZE(bitmap.Width, bitmap.Height);
                POINT sourcePoint = new Point(0, 0);
                POINT topLocation = new Point(Left, Top);
                var blendFunc = new Gdi32.BLENDFUNCTION();
                blendFunc.BlendOp = AC_SRC_OVER;
                blendFunc.BlendFlags = 0;
                // Scales alpha across the whole image: 255 keeps the bitmap's own alpha, while 128
                // halves every pixel's alpha.
                blendFunc.SourceConstantAlpha = opacity;
                blendFunc.AlphaFormat = AC_SRC_ALPHA;
                User32.UpdateLayeredWindow(Handle, screenHdc, ref topLocation, ref size, memoryHdc, ref sourcePoint, default, ref blendFunc, User32.UpdateLayeredWindowFlags.ULW_ALPHA);
            }
            finally
            {
                // The old object is restored before deletion because a GDI bitmap should not be
                // deleted while it is still selected into a DC; both DCs are released even if
                // GetHbitmap threw.
                if (hBitmap != IntPtr.Zero)
                {
                    Gdi32.SelectObject(memoryHdc, oldBitmap);
                    Gdi32.DeleteObject(hBitmap);
                }
                memoryHdc?.Dispose();
                screenHdc?.Dispose();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {

                var parms = base.CreateParams;
                parms.ExStyle |= (int) (User32.WindowStylesEx.WS_EX_LAYERED);
                return parms;
            }
        }
    }
}
