/*
 * Attached boolean property that, when true on a Window, re-centres that window in the primary
 * work area each time its size changes. Setting the property runs the change callback, which
 * subscribes or unsubscribes one static size handler. That handler switches the window to manual
 * placement and computes left and top from the work area, using the DpiAware members when the
 * window is a DpiAwareWindow.
 */
using GarmeVan.WPF;
using System.Windows;

namespace GarmeVan.WPF
{
    public static class NordeTranSizeChangeBehavior
    {
        public static readonly DependencyProperty NordeTranSizeChangeProperty =
            DependencyProperty.RegisterAttached("NordeTranSizeChange", typeof(bool), typeof(NordeTranSizeChangeBehavior),
                                                new UIPropertyMetadata(false, NordeTranSizeChangePropertyChanged));

        public static bool GetNordeTranSizeChange(DependencyObject obj)
        {
            return (bool)obj.GetValue(NordeTranSizeChangeProperty);
        }

        public static void SetNordeTranSizeChange(DependencyObject obj, bool value)
        {
            obj.SetValue(NordeTranSizeChangeProperty, value);
        }

        private static void NordeTranSizeChangePropertyChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not a Window are silently ignored.
            Window window = s as Window;

            if (window == null)
                return;

            // WPF runs this callback only when the value actually changes, so the handler is added
            // once on true and removed on false.
            if ((bool)e.NewValue)
                window.SizeChanged += CenterWindowOnSizeChanged;
            else
                window.SizeChanged -= CenterWindowOnSizeChanged;
        }

        static void CenterWindowOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var window = (Window)sender;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            DpiAwareWindow dpiAwareWindow = window as DpiAwareWindow;
            if (dpiAwareWindow != null)
            {
                // With a work area 1920 wide starting at 0 and a window 800 wide, left = (1920 -
                // 800) / 2 + 0 = 560. Adding the work area origin keeps the result right when the
                // taskbar sits at the left or top.
                dpiAwareWindow.DpiAwareLeft = (SystemParameters.WorkArea.Width - dpiAwareWindow.DpiAwareActualWidth) / 2 + SystemParameters.WorkArea.Left;
                dpiAwareWindow.DpiAwareTop = (SystemParameters.WorkArea.Height - dpiAwareWindow.DpiAwareActualHeight) / 2 + SystemParameters.WorkArea.Top;
            }
            else
            {
                window.Left = (SystemParameters.WorkArea.Width - window.ActualWidth) / 2 + SystemParameters.WorkArea.Left;
                window.Top = (SystemParameters.WorkArea.Height - window.ActualHeight) / 2 + SystemParameters.WorkArea.Top;
            }
        }
    }
}
