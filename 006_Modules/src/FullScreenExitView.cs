using System.Windows;
using System.Windows.Controls;
using GarmeVan.Modules.Contracts.Windows;

/// <summary>
/// The button shown over a full-screen browser window: clicking it closes the view, which ends full screen
/// (KioskBrowser sets IsFullscreen = false when the view closes).
/// </summary>
internal sealed class FullScreenExitView : Window
{
  public FullScreenExitView(IWindow window)
  {
    var bounds = window.Rectangle;
    WindowStyle = WindowStyle.None;
    ResizeMode = ResizeMode.NoResize;
    ShowInTaskbar = false;
    Topmost = true;
    Width = 48;
    Height = 48;
    Left = bounds.Right - Width;
    Top = bounds.Top;
    var button = new Button { Content = "\u2715", FontSize = 20 };
    button.Click += (sender, e) => Close();
    Content = button;
  }
}
