using System.Drawing;
using System.Windows.Forms;
using GarmeVan.Windows;

namespace WindowSpy
{
    /// <summary>Marks a window's rectangle on screen for a while.</summary>
    internal static class Highlighter
    {
        public static void Flash(Window window, int milliseconds)
        {
            var frame = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Bounds = window.Rectangle,
                BackColor = Color.Red,
                Opacity = 0.4
            };
            var timer = new Timer { Interval = milliseconds };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                frame.Close();
            };
            frame.Show();
            timer.Start();
        }
    }
}
