/*
 * Provides a borderless, zero-size, fully transparent and disabled window placed far off screen,
 * so that its handle can receive window messages without taking focus or appearing in the taskbar.
 * PreMessage handlers see each message first and can return true to skip default processing.
 * PostMessage handlers then see the message after that. Activation messages return early, so
 * PostMessage never sees them. Closing is cancelled unless allowClose was passed or ForceClose is
 * called.
 */
using System;
using System.Windows.Forms;

using Vanara.PInvoke;

namespace GarmeVan.Common.Module {
  public partial class InvisibleWindow : Form {
    private readonly bool    _invisible;
    /// <summary>
    /// Read by FormOnFormClosing, and set by ForceClose so that its Close call is not cancelled.
    /// </summary>
    private bool             _allowClose;
    public  event PostWindowMessageEventHandler PostMessage;
    public  event PreWindowMessageEventHandler  PreMessage;

    public InvisibleWindow(bool invisibleCore, bool allowClose, string title = null) {
      _allowClose = allowClose;
      _invisible  = invisibleCore;

      lock (GlobalWpfLock.SyncRoot)
        InitializeComponent();

      Text = string.IsNullOrEmpty(title) ? EmptyString : title;
    }

    protected override CreateParams CreateParams {
      get {
        var createParams = base.CreateParams;

        createParams.ExStyle |= 128;

        return createParams;
      }
    }

    protected override bool ShowWithoutActivation => true;

    protected override void OnShown(EventArgs e) {
      base.OnShown(e);

      // Hides the window straight after its Shown event, which goes through SetVisibleCore with
      // the handle already created.
      Visible = false;
    }

    protected override void SetVisibleCore(bool value) {
      if (!IsHandleCreated) {
        CreateHandle();

        // On the first call the handle is created, and the requested value is replaced by the
        // constructor's invisibleCore flag.
        value = _invisible;
      }

      base.SetVisibleCore(value);
    }

    protected override void WndProc(ref Message m) {
      // Null when no handler is attached, which counts the same as false.
      var handled = PreMessage?.Invoke(ref m);

      switch ((User32.WindowMessage)m.Msg) {
      // These activation messages skip base processing and PostMessage.
      case User32.WindowMessage.WM_ACTIVATE:
        m.Result = (IntPtr)0;
        return;
      case User32.WindowMessage.WM_ACTIVATEAPP:
      case User32.WindowMessage.WM_NCACTIVATE:
        return;
      case User32.WindowMessage.WM_MOUSEACTIVATE:
        m.Result = (IntPtr)3;
        return;
      default:
        if (!handled.HasValue || !handled.Value)
          base.WndProc(ref m);

        break;
      }

      PostMessage?.Invoke(ref m);
    }

    public void ForceClose() {
      _allowClose = true;

      Close();
    }

    private void FormOnFormClosing(object sender, FormClosingEventArgs e) {
      // Cancelling here keeps the window alive when a user or the system tries to close it.
      if (!_allowClose)
        e.Cancel = true;
    }

    #region Component Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer? components;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }
    private void InitializeComponent() {
      SuspendLayout();
      AutoScaleMode = AutoScaleMode.None;
      BackColor = System.Drawing.Color.Fuchsia;
      ClientSize = new System.Drawing.Size(0, 0);
      ControlBox = false;
      Enabled = false;
      FormBorderStyle = FormBorderStyle.None;
      Location = new System.Drawing.Point(-100000, -100000);
      Name = EmptyString;
      Opacity = 0D;
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = EmptyString;
      TransparencyKey = System.Drawing.Color.Fuchsia;
      FormClosing += FormOnFormClosing;
      ResumeLayout(false);
    }

    #endregion
  }
}
