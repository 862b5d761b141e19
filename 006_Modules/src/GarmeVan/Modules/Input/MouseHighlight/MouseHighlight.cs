using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using JsonRPC;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Windows;

namespace GarmeVan.Modules.Input.MouseHighlight
{
    /// <summary>
    /// A round, topmost, click-through overlay in the given colour that follows the mouse cursor
    /// (<see cref="MouseHighlighters"/> calls <see cref="UpdatePosition"/> on every mouse move).
    /// </summary>
    public class MouseHighlight : RPCLifeTimeAwareInstance, IMouseHighlight, IDisposable
    {
        private const int BaseDiameter = 40;

        private readonly IWindows windows;
        private readonly MouseHighlighters owner;
        private readonly OverlayForm form;
        private readonly Thread uiThread;
        private string color;
        private float scale;
        private bool visible = true;
        private System.Threading.Timer flashTimer;

        public MouseHighlight(IWindows windows, MouseHighlighters owner, string color, float scale)
        {
            this.windows = windows;
            this.owner = owner;
            this.color = color;
            this.scale = scale;
            var created = new ManualResetEventSlim();
            OverlayForm overlay = null;
            uiThread = new Thread(() =>
            {
                overlay = new OverlayForm();
                overlay.HandleCreated += (_, _) => created.Set();
                _ = overlay.Handle;
                System.Windows.Forms.Application.Run();
            }) { IsBackground = true, Name = nameof(MouseHighlight) };
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            created.Wait();
            form = overlay;
            Apply();
            windows?.TriggerZOrderHandler();
        }

        public bool Visible { get => visible; set { visible = value; Apply(); } }

        public string Color { get => color; set { color = value; Apply(); } }

        public float Scale { get => scale; set { scale = value; Apply(); } }

        public float FlashDurationInSeconds { get; set; } = 1f;

        /// <summary>Shows the highlight for <see cref="FlashDurationInSeconds"/>, then back to <see cref="Visible"/>.</summary>
        public void Flash()
        {
            OnForm(() => form.Visible = true);
            flashTimer?.Dispose();
            flashTimer = new System.Threading.Timer(_ => Apply(), null, TimeSpan.FromSeconds(FlashDurationInSeconds), Timeout.InfiniteTimeSpan);
        }

        public void UpdatePosition()
        {
            OnForm(() =>
            {
                var cursor = Cursor.Position;
                form.Location = new Point(cursor.X - form.Width / 2, cursor.Y - form.Height / 2);
            });
        }

        public void Remove()
        {
            owner.Remove(this);
        }

        private void Apply()
        {
            OnForm(() =>
            {
                var diameter = Math.Max(1, (int)(BaseDiameter * scale));
                form.BackColor = ColorTranslator.FromHtml(color);
                form.Size = new Size(diameter, diameter);
                using (var path = new GraphicsPath())
                {
                    path.AddEllipse(0, 0, diameter, diameter);
                    form.Region = new Region(path);
                }
                form.Visible = visible;
            });
            UpdatePosition();
        }

        private void OnForm(Action action)
        {
            if (form == null || form.IsDisposed)
                return;
            if (form.InvokeRequired)
                form.BeginInvoke(action);
            else
                action();
        }

        public void Dispose()
        {
            flashTimer?.Dispose();
            OnForm(() =>
            {
                form.Close();
                System.Windows.Forms.Application.ExitThread();
            });
        }

        private sealed class OverlayForm : Form
        {
            public OverlayForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                TopMost = true;
                StartPosition = FormStartPosition.Manual;
                Opacity = 0.5;
            }

            protected override bool ShowWithoutActivation => true;

            protected override CreateParams CreateParams
            {
                get
                {
                    var p = base.CreateParams;
                    p.ExStyle |= 0x20 | 0x80 | 0x08000000; // WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE
                    return p;
                }
            }
        }
    }
}
