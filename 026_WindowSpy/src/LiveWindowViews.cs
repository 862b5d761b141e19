using System;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace WindowSpy
{
    using Windows = GarmeVan.Windows.Windows;

    /// <summary>Shows, twice a second, the window a user32 query names (the focused one, the one under the cursor).</summary>
    public abstract class LiveWindowView : Form
    {
        private Windows windows;
        private readonly Label label = new Label { Dock = DockStyle.Fill };
        private readonly Timer timer = new Timer { Interval = 500 };

        protected LiveWindowView(string title)
        {
            Text = title;
            Width = 600;
            Height = 100;
            TopMost = true;
            Controls.Add(label);
            timer.Tick += (sender, e) => Refresh();
            timer.Start();
            FormClosed += (sender, e) =>
            {
                timer.Dispose();
                windows?.Dispose();
            };
        }

        protected abstract HWND Query();

        public override void Refresh()
        {
            try
            {
                windows = windows ?? new Windows();
                label.Text = windows.GetWindow((long)Query().DangerousGetHandle())?.ToString();
            }
            catch (Exception exception)
            {
                label.Text = exception.Message;
            }
            base.Refresh();
        }
    }

    public class LiveActiveWindowView : LiveWindowView
    {
        public LiveActiveWindowView() : base("Live focused window")
        {
        }

        protected override HWND Query() => User32.GetForegroundWindow();
    }

    public class WhatsBelowTheMouse : LiveWindowView
    {
        public WhatsBelowTheMouse() : base("What's below the mouse")
        {
        }

        protected override HWND Query() => User32.WindowFromPoint(Cursor.Position);
    }
}
