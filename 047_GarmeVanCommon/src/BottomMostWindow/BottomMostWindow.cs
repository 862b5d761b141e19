/*
 * Keeps a form at the bottom of the Z-order, choosing the method at construction. Without an
 * owner, each matching window-position message has its WINDOWPOS rewritten to insert the window at
 * HWND_BOTTOM before the base WndProc handles it. With an owner, that rewrite is skipped. Instead,
 * a timer checks whether this window sits directly above its owner and pushes it to the bottom
 * when it does not. On load the window is sent to the bottom once, without moving, resizing or
 * activating it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarmeVan.Common.Module;
using Vanara.PInvoke;

namespace GarmeVan.Common.BottomMostWindow;

public class BottomMostWindow : InvisibleWindow
{
    private readonly Form _owner;
    private IContainer components;
    private Timer timer;
    public BottomMostWindow(bool isInvisible = false, Form owner = null) : base(isInvisible, allowClose: true, "_bottomMostWindow_")
    {
        _owner = owner;
        InitializeComponent();
        if (_owner != null)
        {
            base.Owner = owner;
            base.Text += " (Attached to owner)";
            // The timer only runs for an owned window, because IsTopwindow reads base.Owner, which
            // is set just above.
            timer.Enabled = true;
        }
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 70 && _owner == null)
        {
            ProcessWindowPosChanged(ref m);
        }
        base.WndProc(ref m);
    }

    private void ProcessWindowPosChanged(ref Message here)
    {
        User32.WINDOWPOS windowPos = Marshal.PtrToStructure<User32.WINDOWPOS>(here.LParam);
        windowPos.hwndInsertAfter = HWND.HWND_BOTTOM;
        Marshal.StructureToPtr(windowPos, here.LParam, fDeleteOld: true);
    }

    private void BottomMostWindow_Load(object sender, EventArgs e)
    {
        User32.SetWindowPos(base.Handle, HWND.HWND_BOTTOM, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOACTIVATE);
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        if (!IsTopwindow())
        {
            User32.SetWindowPos(base.Handle, HWND.HWND_BOTTOM, 0, 0, 0, 0, User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOACTIVATE);
        }
    }

    private bool IsTopwindow()
    {
        HWND window = User32.GetWindow(base.Owner.Handle, User32.GetWindowCmd.GW_HWNDPREV);
        return window == (HWND)base.Handle;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            // Disposing components also disposes the timer created inside it, so no more ticks
            // arrive.
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.timer = new System.Windows.Forms.Timer(this.components);
        base.SuspendLayout();
        // 
        // timer
        // 
        this.timer.Tick += new System.EventHandler(this.Timer_Tick);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.BackColor = System.Drawing.Color.Black;
        base.ClientSize = new System.Drawing.Size(284, 261);
        base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        base.Name = "_bottomMostWindow_";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = "_bottomMostWindow_";
        base.Load += new System.EventHandler(this.BottomMostWindow_Load);
        base.ResumeLayout(false);
    }
}
