/*
 * Lets a settable raw window handle be passed as IWin32Window.
 */
using System;
using System.Windows.Forms;

internal sealed class WindowHandleHolder : IWin32Window
{
    public IntPtr Handle { get; set; }
}
