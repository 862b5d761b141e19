/*
 * Shows a Windows Magnification API child control inside a topmost, layered, click-through popup
 * that follows a screen point. Show creates the popup and its child, applies the zoom transform,
 * and starts a background loop that repaints the child about every 33 ms. Close stops that loop
 * and destroys both windows. magBand is the shared state: the setters and FireMousePositionChanged
 * touch native windows only while it is live, so values set before Show are just stored.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common;
using Vanara.PInvoke;
using User32 = Vanara.PInvoke.User32;
using Kernel32 = Vanara.PInvoke.Kernel32;
using Magnification = Vanara.PInvoke.Magnification;

namespace GarmeVan.Magnifier
{
    public sealed class MagnifierWindow : NativeWindowEx, IDisposable
    {
        /// <summary>
        /// Null, or a null handle, means the lens is not shown; every native call is guarded by
        /// this check.
        /// </summary>
        private User32.SafeHWND magBand;
        private float factor = 2.0f;
        private int windowSize = 100;
        private CancellationTokenSource refreshTokenSource;
        
        public event MagnificationValueChangedEventHandler<long> WindowHandleChanged;

        public MagnifierWindow()
        {
        }

        protected override void OnHandleChange()
        {
            base.OnHandleChange();
            // The handle is reported as a long so it fits the event type declared in
            // IMagnification.
            WindowHandleChanged?.Invoke(Handle.ToInt64());
        }

        private async Task RefreshMagWindowTimer(CancellationToken cancellationToken)
        {
            // 33 ms gives roughly 30 repaints per second.
            const int refreshRateInMilliseconds = 33;

            try
            {
                // The handle is copied so the loop keeps its own reference after Close clears the
                // field. Cancellation usually surfaces as OperationCanceledException from
                // Task.Delay, which the catch absorbs.
                var band = magBand;
                while (!cancellationToken.IsCancellationRequested)
                {
                    User32.InvalidateRect(band, (PRECT) null, true);
                    await Task.Delay(TimeSpan.FromMilliseconds(refreshRateInMilliseconds), cancellationToken);
                }
            }
            catch (Exception)
            {
                // quit silently if error
            }
        }

        private void StartRefreshTimer()
        {
            refreshTokenSource = new CancellationTokenSource();
            var token = refreshTokenSource.Token;
            // Runs fire-and-forget on the thread pool. The token is taken first so that
            // StopRefreshTimer can later replace or clear the field without affecting this loop.
            Task.Run(() => RefreshMagWindowTimer(token));
        }

        private void StopRefreshTimer()
        {
            // Cancel comes before Dispose so the running loop observes cancellation. Both calls
            // are null-safe, so Close also works when Show never ran.
            refreshTokenSource?.Cancel();
            refreshTokenSource?.Dispose();
            refreshTokenSource = null;
        }

        public float Factor
        {
            set
            {
                if (factor == value) return;
                factor = value;
                // Before Show, the value is only stored; Show applies it through UpdateFactor.
                if (magBand == null || magBand.IsNull) return;
                UpdateFactor();
            }
            get => factor;
        }

        public int WindowSize
        {
            get => windowSize;
            set
            {
                if (windowSize == value) return;
                windowSize = value;
                if (magBand == null || magBand.IsNull) return;
                // Size is fixed in the CreateParams at creation time, so a new size means
                // rebuilding both windows.
                Close();
                Show();
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            // The loop is stopped first so it stops repainting before the child handle is
            // released.
            StopRefreshTimer();

            magBand?.Close();
            magBand = null;

            if (Handle != IntPtr.Zero)
                DestroyHandle();
        }

        public void Show()
        {
            // Check if magBand exists and is valid
            if (magBand != null && !magBand.IsNull)
            {
                return;
            }

            // Get the cursor's position.
            var point = Cursor.Position;

            // Calculate the balanced position.
            var balancedPosition = CalculateBalancedPosition(point);

            // Topmost, layered and transparent extended styles keep the lens above other windows
            // while mouse input passes through to the windows beneath.
            CreateHandle(new CreateParams
            {
                ExStyle = Native.WS_EX_TOPMOST
                          | (int)User32.WindowStylesEx.WS_EX_LAYERED
                          | (int)User32.WindowStylesEx.WS_EX_TRANSPARENT
                          | 0x02000000,
                Style = Native.WS_POPUP |
                        Native.WS_THICKFRAME |
                        Native.WS_SYSMENU |
                        Native.WS_MAXIMIZEBOX |
                        Native.WS_CLIPCHILDREN,
                ClassName = Native.WC_MAGNIFIERWINDOW,
                Caption = "MagnifierWindow",
                Width = windowSize,
                Height = windowSize,
                X = balancedPosition.X,
                Y = balancedPosition.Y
            });

            // A layered window stays invisible until its attributes are set; alpha 255 makes it
            // fully opaque.
            User32.SetLayeredWindowAttributes(Handle, 0, 255, User32.LayeredWindowAttributes.LWA_ALPHA);

            User32.GetClientRect(Handle, out var clientRect);
            
            var hInstance = Kernel32.GetModuleHandle();
            
            // Create a child window of type "Magnifier".
            magBand = User32.CreateWindow(Native.WC_MAGNIFIER, "MagnifierHost",
                User32.WindowStyles.WS_CHILD | User32.WindowStyles.WS_VISIBLE, clientRect.left, clientRect.top, clientRect.right, clientRect.bottom,
                Handle, IntPtr.Zero, hInstance);
            
            // UpdateFactor also sets the source area, so the first frame is right. SW_SHOWNA shows
            // the lens without taking focus from the active window.
            UpdateFactor();
            StartRefreshTimer();
            User32.InvalidateRect(magBand, (PRECT) null, true);
            User32.ShowWindow(Handle, ShowWindowCommand.SW_SHOWNA);
        }

        private void UpdateFactor()
        {
            var transform = Magnification.MAGTRANSFORM.Identity;
            // Only the x and y scale entries are changed, so both axes zoom by the same factor.
            transform[0, 0] = factor;
            transform[1, 1] = factor;
            transform[2, 2] = 1.0f;
            Magnification.MagSetWindowTransform(magBand, ref transform);
            // The visible source area depends on the factor, so it is recomputed here.
            FireMousePositionChanged();
        }

        public void FireMousePositionChanged(int? x = null, int? y = null)
        {
            if (magBand == null || magBand.IsNull) return;
            // If either coordinate is missing, both are taken from the cursor.
            if (x == null || y == null)
            {
                var point = Cursor.Position;
                x = point.X;
                y = point.Y;
            }

            var lensOffsetX = 1;
            // Half the window size divided by the zoom factor. For example, windowSize 100 and
            // Factor 2 give 25, so the source starts 25 px left of the point. The offset term,
            // (int)(1/2), adds 0 there, but at Factor 1 it shifts the source by 1 px.
            var actualWidthInSource = (int) (windowSize / 2.0f / Factor);

            {
                var lensOffsetY = 0;
                var actualHeightInSource = (int) (windowSize / 2.0f / Factor);

                RECT sourceRect = new RECT
                {
                    left = x.Value - actualWidthInSource + (int)(lensOffsetX / Factor),
                    top = y.Value - actualHeightInSource + (int)(lensOffsetY / Factor) + (int)(lensOffsetX / Factor),
                    right = windowSize,
                    bottom = windowSize
                };

                Magnification.MagSetWindowSource(magBand, sourceRect);
            }

            var position = CalculateBalancedPosition(new Point(x.Value, y.Value));
            // The repaint flag is false because the magnifier child is invalidated explicitly
            // next.
            User32.MoveWindow(Handle, position.X, position.Y, windowSize, windowSize, false);
            User32.InvalidateRect(magBand, (PRECT) null, true);
        }
        
        private Point CalculateBalancedPosition(Point cursorPoint)
        {
            var workingArea = Screen.FromPoint(cursorPoint).Bounds;

            // Clamps the centred window inside the screen bounds. On a 0–1920 screen with size
            // 100, cursor x 1900 gives min(1850, 1820) = 1820, and cursor x 10 gives max(0, -40) =
            // 0.
            var posX = Math.Max(workingArea.Left, Math.Min(cursorPoint.X - windowSize / 2, workingArea.Right - windowSize));
            var posY = Math.Max(workingArea.Top, Math.Min(cursorPoint.Y - windowSize / 2, workingArea.Bottom - windowSize));

            return new Point(posX, posY);
        }
    }
}
