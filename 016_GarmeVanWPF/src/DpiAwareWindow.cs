using System.Windows;
using System.Windows.Media;

namespace GarmeVan.WPF;

/// <summary>
/// A window that can be placed and sized in device pixels (e.g. a screen's bounds); DpiAwareScaleX/Y are the
/// device pixels per unit of the monitor the window is on.
/// </summary>
public class DpiAwareWindow : Window {
	public DpiAwareWindow() : this(true) {
	}

	/// <param name="makeDpiAwareOnLoad">false: a derived window calls <see cref="DpiAwareHelper.MakeDpiAware" /> itself.</param>
	public DpiAwareWindow(bool makeDpiAwareOnLoad) {
		if (makeDpiAwareOnLoad)
			Loaded += (_, _) => DpiAwareHelper.MakeDpiAware(this, null);
	}

	public double DpiAwareScaleX { get; private set; } = 1;

	public double DpiAwareScaleY { get; private set; } = 1;

	public double DpiAwareLeft {
		get => Left * DpiAwareScaleX;
		set => Left = value / DpiAwareScaleX;
	}

	public double DpiAwareTop {
		get => Top * DpiAwareScaleY;
		set => Top = value / DpiAwareScaleY;
	}

	public double DpiAwareWidth {
		get => Width * DpiAwareScaleX;
		set => Width = value / DpiAwareScaleX;
	}

	public double DpiAwareHeight {
		get => Height * DpiAwareScaleY;
		set => Height = value / DpiAwareScaleY;
	}

	public double DpiAwareActualWidth => ActualWidth * DpiAwareScaleX;

	public double DpiAwareActualHeight => ActualHeight * DpiAwareScaleY;

	internal void UpdateDpiScale(DpiScale dpi) {
		DpiAwareScaleX = dpi.DpiScaleX;
		DpiAwareScaleY = dpi.DpiScaleY;
	}

	protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi) {
		base.OnDpiChanged(oldDpi, newDpi);
		UpdateDpiScale(newDpi);
	}
}

public static class DpiAwareHelper {
	/// <summary>Takes the DPI of the window's monitor into its DpiAware* values and snaps the root to device pixels.</summary>
	public static void MakeDpiAware(Window window, System.Windows.Controls.Border root) {
		if (window is DpiAwareWindow dpiAwareWindow)
			dpiAwareWindow.UpdateDpiScale(VisualTreeHelper.GetDpi(window));
		if (root != null) {
			root.SnapsToDevicePixels = true;
			root.UseLayoutRounding = true;
		}
	}
}
