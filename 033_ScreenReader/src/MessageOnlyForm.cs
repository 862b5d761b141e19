/*
 * A Windows Forms form whose window becomes message-only as soon as its handle exists.
 */
using System;
using System.Windows.Forms;
using Vanara.PInvoke;

internal sealed class MessageOnlyForm : Form
{
	protected override void OnHandleCreated(EventArgs a_e)
	{
		base.OnHandleCreated(a_e);
		// Runs after the base call, because reparenting needs the created handle.
		this.MakeMessageOnly();
	}

	private void MakeMessageOnly()
	{
		// -3 is the Win32 HWND_MESSAGE parent, which makes the window message-only.
		IntPtr messageParent = new IntPtr(-3);
		User32.SetParent(base.Handle, messageParent);
	}
}
