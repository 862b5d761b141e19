/*
 * A borderless WinForms window that never takes activation and tries to stay at the bottom of the
 * z-order. An ownerless window rewrites every z-order change to HWND_BOTTOM in
 * WM_WINDOWPOSCHANGING. An owned window instead enables a timer and sends itself to the bottom
 * whenever it is not directly above its owner. Close requests from FormClosing are always
 * cancelled.
 */
using NativeWin32;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Shell.Protectors
{
    public sealed class BackgroundImageWindow : Form
    {
        private readonly bool _isInvisible;
        private readonly BackgroundImageWindow _owner;
        private System.Windows.Forms.Timer timer;
        private System.ComponentModel.IContainer components;

        public BackgroundImageWindow(BackgroundImageWindow owner = null, bool isInvisible = false)
        {
            _isInvisible = isInvisible;
            _owner = owner;

            InitializeComponent();

            if (_owner != null)
            {
                Owner = owner;

                // Debugging purpose
                this.Text += "_1";

                // The timer only runs for an owned window. The ownerless window relies on the
                // WM_WINDOWPOSCHANGING rewrite instead.
                timer.Enabled = true;
            }
        }


        /// <summary>
        /// Showing the window does not take focus away from the active window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var createParams = base.CreateParams;
                createParams.ExStyle |= 0x80; // WS_EX_TOOLWINDOW
                return createParams;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                // On the first visibility change, the handle is created and the requested value is
                // replaced. The window is shown unless it was built as invisible, so Show on the
                // companion window leaves it hidden. Later calls pass through unchanged.
                value = !_isInvisible;
            }
            base.SetVisibleCore(value);
        }

        protected override void WndProc(ref Message message)
        {
            var m = (User32.WindowMessage) message.Msg;
            switch (m)
            {
                case User32.WindowMessage.WM_ACTIVATE:
                    // Activation messages return before base.WndProc, so WinForms never treats the
                    // window as active.
                    message.Result = new System.IntPtr(0);
                    return;

                case User32.WindowMessage.WM_ACTIVATEAPP:
                case User32.WindowMessage.WM_NCACTIVATE:
                    return;

                case User32.WindowMessage.WM_MOUSEACTIVATE:
                    // 3 is MA_NOACTIVATE: a click reaches the window without activating it.
                    message.Result = new System.IntPtr(3);
                    return;
                case User32.WindowMessage.WM_WINDOWPOSCHANGING:
                    if (_owner == null)
                    {
                        // Only the ownerless window forces the bottom position here. The owned
                        // window passes through, and its timer handles ordering.
                        SetHwndBottom(ref message);
                        break;
                    }
                    break;
            }
            base.WndProc(ref message);
        }

        private void SetHwndBottom(ref Message message)
        {
            // The WINDOWPOS that Windows is about to apply is read from lParam, and its
            // insert-after handle is changed. It is then written back to the same memory, so the
            // pending move uses the new z-order.
            var position = (User32.WINDOWPOS)message.GetLParam(typeof(User32.WINDOWPOS));
            position.hwndInsertAfter = HWND.HWND_BOTTOM;

            Marshal.StructureToPtr(position, message.LParam, true);
        }

        private void OnLoad(object sender, System.EventArgs e)
        {
            // Pushes the window to the bottom once when it loads, without moving, resizing or
            // activating it.
            bool success   = User32.SetWindowPos(Handle, HWND.HWND_BOTTOM, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOSIZE);
        }

        private void windowImageClosing(object sender, FormClosingEventArgs e)
        {
            // Every close request is cancelled, whatever its reason.
            e.Cancel = true;
        }


        private bool IsDirectlyAboveMainWindow()
        {
            // GW_HWNDPREV returns the window just above the owner in z-order. A match means this
            // window already sits right on top of its owner.
            var windowAboveOwner = User32.GetWindow(Owner.Handle, User32.GetWindowCmd.GW_HWNDPREV);

            return windowAboveOwner == Handle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) { this.components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer keeps the WinForms default interval and only starts from the constructor for
        /// an owned window. Its tick moves the window to the bottom only when it has drifted from
        /// just above its owner. The form has no border, icon or taskbar entry, and manual start
        /// position lets the protector set Location directly.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();

            //
            // timer
            //
            this.timer.Tick += new System.EventHandler((sender, args) =>
            {
                if (IsDirectlyAboveMainWindow())
                {
                    return;
                }

                bool success = User32.SetWindowPos(Handle, HWND.HWND_BOTTOM, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOACTIVATE | User32.SetWindowPosFlags.SWP_NOSIZE);
            });
            this.ResumeLayout(false);

            this.SuspendLayout();
            // 
            // BackgroundImageWindow
            // 

            this.Text = "BackgroundImageWindow";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Enabled = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.OnLoad);
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "SkinWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.windowImageClosing);
            this.ResumeLayout(false);
        }
    }
}
