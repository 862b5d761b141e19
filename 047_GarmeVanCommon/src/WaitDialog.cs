using System;
using System.Windows;
using System.Windows.Controls;

namespace GarmeVan.Common
{
    /// <summary>
    /// A small borderless window in the middle of the screen telling the user to wait (008 profile
    /// initialization, 039 runtime script and server connection). Made on the calling WPF thread;
    /// Close may be called from any thread. Its fields name no PresentationFramework type: Mono, which lacks WPF, can
    /// then still load this class when it looks over the assembly (JsonRPC's module scan).
    /// </summary>
    public sealed class WaitDialog : IDisposable
    {
        private readonly System.Windows.Threading.Dispatcher dispatcher;
        private readonly Action close;

        private WaitDialog(bool topmost, string text)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = topmost,
                Content = new TextBlock { Text = text ?? "Please wait...", Margin = new Thickness(32), FontSize = 18 }
            };
            window.Show();
            dispatcher = window.Dispatcher;
            close = window.Close;
        }

        public static WaitDialog Create(bool topmost = false) => new WaitDialog(topmost, null);

        public static IDisposable CreateDisposable(bool topmost, string text) => new WaitDialog(topmost, text);

        public void Close() => dispatcher.BeginInvoke(close);

        public void Dispose() => Close();
    }
}
