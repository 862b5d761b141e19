using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Input
{
    public class TouchProtector : Form
    {
        private IContainer components;

        public TouchProtector(GarmeVan.Configuration.Rectangle area, bool isDebugMode)
        {
            this.InitializeComponent();
            base.ClientSize = new Size(area.Width, area.Height);
            base.Location = new Point(area.Left, area.Top);
            if (isDebugMode)
            {
                base.Opacity = 0.1;
                return;
            }
            base.Opacity = 0.00392156862745098;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBoundsCore(x, y, width, height, specified);
            User32.MoveWindow(base.Handle, x, y, width, height, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Red;
            base.ClientSize = new Size(284, 261);
            base.ControlBox = false;
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "TouchProtector";
            base.Opacity = 0.01;
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "TouchProtector";
            base.TopMost = true;
            base.ResumeLayout(false);
        }
    }
}
