using System.Windows;
using System.Windows.Controls;

namespace GarmeVan.WPF.Controls;

/// <summary>Content container whose input events the owning view handles (see Themes/Generic.xaml).</summary>
public class TouchLockControl : ContentControl {
	static TouchLockControl() {
		DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchLockControl), new FrameworkPropertyMetadata(typeof(TouchLockControl)));
	}
}
