/*
 * Custom-chrome window that draws its own title bar through WindowChrome, wires its template's
 * caption buttons and can refuse to close. When the window loads, the Loaded handler looks up the
 * template parts, builds the chrome, computes which caption buttons show, and attaches the click
 * handlers. Changes to ScaleFactor, ShowTitleBar or AllowResizing rebuild the chrome. Changes to
 * CanMaximize or WindowState recompute the two read-only visibility flags the template binds to.
 * WindowExtensions sets or clears the native minimize and maximize style bits to match CanMinimize
 * and CanMaximize.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shell;

namespace GarmeVan.WPF.Controls;

[TemplatePart(Name = "PART_MinimizeButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_MaximizeButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_RestoreButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
[TemplatePart(Name = "PART_Root", Type = typeof(Border))]
public class GarmeVanWindow : DpiAwareWindow {
	public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.Register(nameof(ScaleFactor), typeof(double), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(StyleProperties.WindowScaleFactor, OnScaleFactorCallBack));
	/// <summary>
	/// This property has no change callback, so a new value only takes effect at the next chrome
	/// rebuild.
	/// </summary>
	public static readonly DependencyProperty CaptionHeightProperty = DependencyProperty.Register(nameof(CaptionHeight), typeof(double), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(32d));
	/// <summary>
	/// Each side defaults to 10 and is multiplied by ScaleFactor only, not by the DPI scale.
	/// </summary>
	public static readonly DependencyProperty ResizeThicknessProperty = DependencyProperty.Register(nameof(ResizeThickness), typeof(Thickness), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(new Thickness(10)));
	public static readonly DependencyProperty AllowResizingProperty = DependencyProperty.Register(nameof(AllowResizing), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true, OnAllowResizingCallBack));
	public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register(nameof(CanClose), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true));
	public static readonly DependencyProperty CanMinimizeProperty = DependencyProperty.Register(nameof(CanMinimize), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true));
	/// <summary>
	/// Its callback recomputes the visibility flags but does not rebuild the chrome, so ResizeMode
	/// and the native maximize bit keep their old values.
	/// </summary>
	public static readonly DependencyProperty CanMaximizeProperty = DependencyProperty.Register(nameof(CanMaximize), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true, OnWindowStateChangedCallback));
	public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(nameof(ShowTitleBar), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true, OnShowTitleBarCallBack));
	public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(nameof(ShowTitle), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(true));
	public static readonly DependencyProperty CustomTitleBarContentProperty = DependencyProperty.Register(nameof(CustomTitleBarContent), typeof(ControlTemplate), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(null));
	/// <summary>
	/// Keys are internal so only this assembly can set the flags; templates read them through the
	/// public getters below.
	/// </summary>
	internal static readonly DependencyPropertyKey IsMaximizeButtonVisibleProperty = DependencyProperty.RegisterReadOnly(nameof(IsMaximizeButtonVisible), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(false));
	internal static readonly DependencyPropertyKey IsRestoreButtonVisibleProperty = DependencyProperty.RegisterReadOnly(nameof(IsRestoreButtonVisible), typeof(bool), typeof(GarmeVanWindow), new FrameworkPropertyMetadata(false));

	public ControlTemplate? CustomTitleBarContent {
		get => (ControlTemplate?)GetValue(CustomTitleBarContentProperty);
		set => SetValue(CustomTitleBarContentProperty, value);
	}

	public double CaptionHeight {
		get { return (double)GetValue(CaptionHeightProperty); } 
		set { SetValue(CaptionHeightProperty, value); }
	}

	public Thickness ResizeThickness {
		get { return (Thickness)GetValue(ResizeThicknessProperty); }
		set { SetValue(ResizeThicknessProperty, value); }
	}

	public bool AllowResizing {
		get { return (bool)GetValue(AllowResizingProperty); }
		set { SetValue(AllowResizingProperty, value); }
	}

	public bool ShowTitleBar {
		get { return (bool)GetValue(ShowTitleBarProperty); }
		set { SetValue(ShowTitleBarProperty, value); }
	}

	public bool ShowTitle {
		get { return (bool)GetValue(ShowTitleProperty); }
		set { SetValue(ShowTitleProperty, value); }
	}

	public bool CanClose {
		get { return (bool)GetValue(CanCloseProperty); }
		set { SetValue(CanCloseProperty, value); }
	}

	public bool CanMinimize {
		get { return (bool)GetValue(CanMinimizeProperty); }
		set { SetValue(CanMinimizeProperty, value); }
	}

	public bool CanMaximize {
		get { return (bool)GetValue(CanMaximizeProperty); }
		set { SetValue(CanMaximizeProperty, value); }
	}

	public double ScaleFactor {
		get { return (double)GetValue(ScaleFactorProperty); }
		set { SetValue(ScaleFactorProperty, value); }
	}

	public bool IsMaximizeButtonVisible {
		get { return (bool)GetValue(IsMaximizeButtonVisibleProperty.DependencyProperty); }
	}

	public bool IsRestoreButtonVisible {
		get { return (bool)GetValue(IsRestoreButtonVisibleProperty.DependencyProperty); }
	}

	/// <summary>
	/// Cancels every close attempt, including the one from the close button, while CanClose is
	/// false, unless ForceClose has set the flag first.
	/// </summary>
	private void GarmeVanWindow_Closing(object sender, CancelEventArgs e) {
		if (forcedClose || CanClose)
			return;
		e.Cancel = true;
	}

	static GarmeVanWindow() {
		DefaultStyleKeyProperty.OverrideMetadata(typeof(GarmeVanWindow), new FrameworkPropertyMetadata(typeof(GarmeVanWindow)));
		WindowStateProperty.OverrideMetadata(typeof(GarmeVanWindow), new FrameworkPropertyMetadata(OnWindowStateChangedCallback));
	}

	/// <summary>
	/// Set once by ForceClose and never cleared.
	/// </summary>
	private bool forcedClose;

	public void ForceClose() {
		forcedClose = true;
		Close();
	}

	/// <summary>
	/// FindName returns null for a missing part; a template without any one of the four buttons
	/// makes the Loaded handler throw when it attaches the click handler.
	/// </summary>
	protected GarmeVanWindow() : base(false) {
		Loaded += (_, _) => {
			var root = (Border)Template.FindName("PART_Root", this);
			var minimizeButton = (Button)Template.FindName("PART_MinimizeButton", this);
			var maximizeButton = (Button)Template.FindName("PART_MaximizeButton", this);
			var restoreButton = (Button)Template.FindName("PART_RestoreButton", this);
			var closeButton = (Button)Template.FindName("PART_CloseButton", this);
			DpiAwareHelper.MakeDpiAware(this, root);
			// Runs here because the window handle exists by the time Loaded fires, which the
			// native style call at the end of UpdateWindowChrome needs.
			UpdateWindowChrome();
			OnWindowStateChanged();
			minimizeButton.Click += MinimizeButton_Click;
			maximizeButton.Click += MaximizeRestoreButton_Click;
			restoreButton.Click += MaximizeRestoreButton_Click;
			closeButton.Click += CloseButton_Click;
		};
		Closing += GarmeVanWindow_Closing;
	}

	private void UpdateWindowChrome()
	{
		// Example: AllowResizing false, CanMinimize true, CanMaximize false gives CanMinimize; if
		// all three are false it gives NoResize.
		if (AllowResizing || (CanMinimize && CanMaximize))
			ResizeMode = System.Windows.ResizeMode.CanResize;
		else if (CanMinimize)
			ResizeMode = System.Windows.ResizeMode.CanMinimize;
		else
			ResizeMode = System.Windows.ResizeMode.NoResize;
		// The caption height is scaled by ScaleFactor times DpiAwareScaleX, while the resize
		// border is scaled by ScaleFactor alone; with CaptionHeight 32, ScaleFactor 1.25 and
		// DpiAwareScaleX 1.5 the caption is 60.
		var scale = ScaleFactor;
		var effectiveScaleFactor = scale * DpiAwareScaleX;
		// When ShowTitleBar is false the caption height is 0, which leaves no area where a drag
		// moves the window.
		var chrome = new WindowChrome() {
			CaptionHeight = ShowTitleBar ? CaptionHeight * effectiveScaleFactor : 0,
			ResizeBorderThickness = AllowResizing
				? new Thickness(ResizeThickness.Left * scale, ResizeThickness.Top * scale, ResizeThickness.Right * scale, ResizeThickness.Bottom * scale)
				: new Thickness(0)
		};
		// Each rebuild attaches a new WindowChrome instance, replacing the one set before.
		WindowChrome.SetWindowChrome(this, chrome);
		// Must only be done when the window handle is already available
		this.SetMinimizeAndMaximizeButtonVisibility(CanMinimize, CanMaximize);
	}

	private static void OnScaleFactorCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
		if (sender is GarmeVanWindow win)
			win.UpdateWindowChrome();
	}

	private static void OnShowTitleBarCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
		if (sender is GarmeVanWindow win)
			win.UpdateWindowChrome();
	}

	private static void OnAllowResizingCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
		if (sender is GarmeVanWindow win)
			win.UpdateWindowChrome();
	}

	private void CloseButton_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void MaximizeRestoreButton_Click(object sender, RoutedEventArgs e)
	{
		// Any state other than Maximized, including Minimized, goes to Maximized.
		WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
	}

	private void MinimizeButton_Click(object sender, RoutedEventArgs e)
	{
		WindowState = System.Windows.WindowState.Minimized;
	}

	/// <summary>
	/// Registered both for CanMaximize and, through the static constructor's override, for
	/// WindowState.
	/// </summary>
	private static void OnWindowStateChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
	{
		if (sender is GarmeVanWindow win)
			win.OnWindowStateChanged();
	}

	private void OnWindowStateChanged()
	{
		// Any SizeToContent other than Manual hides both buttons even when CanMaximize is true.
		var showMaximize = CanMaximize && SizeToContent == SizeToContent.Manual;
		var maximized = showMaximize && WindowState == System.Windows.WindowState.Maximized;
		var normal = showMaximize && WindowState == System.Windows.WindowState.Normal;
		// At most one flag is true: Normal shows maximize, Maximized shows restore, and Minimized
		// shows neither.
		SetValue(IsMaximizeButtonVisibleProperty, normal);
		SetValue(IsRestoreButtonVisibleProperty, maximized);
	}
}

internal static class WindowExtensions
{
	/// <summary>
	/// The index that makes GetWindowLong and SetWindowLong read and write the window style.
	/// </summary>
	private const int GWL_STYLE = -16;

	private const int WS_MAXIMIZEBOX = 0x10000;

	private const int WS_MINIMIZEBOX = 0x20000;

	[DllImport("user32.dll")]
	private static extern int GetWindowLong(IntPtr hwnd, int index);

	[DllImport("user32.dll")]
	private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

	/// <summary>
	/// Reads the current style, sets or clears only the minimize and maximize box bits, and writes
	/// the result back, so every other style bit is left unchanged.
	/// </summary>
	internal static void SetMinimizeAndMaximizeButtonVisibility(this Window window, bool minimize, bool maximize) {
		var windowHandle = new WindowInteropHelper(window).Handle;
		var windowStyle = GetWindowLong(windowHandle, GWL_STYLE);

		if (minimize)
			windowStyle |= WS_MINIMIZEBOX;
		else
			windowStyle &= ~WS_MINIMIZEBOX;

		if (maximize)
			windowStyle |= WS_MAXIMIZEBOX;
		else
			windowStyle &= ~WS_MAXIMIZEBOX;

		SetWindowLong(windowHandle, GWL_STYLE, windowStyle);
	}
}
