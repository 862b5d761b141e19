/*
 * Mirrors the native notification-area icon record field by field in Unicode sequential layout and
 * exposes it read-only through INotifyIconData, widening the 32-bit handle fields to IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Vanara.PInvoke;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconDataStruct : INotifyIconData
{
    public uint cbSize;

    public uint hwnd;

    public uint uID;

    public Shell32.NIF uFlags;

    public uint uCallbackMessage;

    public uint hIcon;

    /// <summary>
    /// Tip, info text and title are inline fixed buffers of 128, 256 and 64 UTF-16 characters;
    /// longer strings are cut to fit when marshaled.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string szTip;

    public Shell32.NIS dwState;

    public Shell32.NIS dwStateMask;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szInfo;

    /// <summary>
    /// One field shared by the balloon timeout and the interface version, depending on the message.
    /// </summary>
    public int uTimeoutOrVersion;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string szInfoTitle;

    public Shell32.NIIF dwInfoFlags;

    public Guid guidItem;

    public uint hBalloonIcon;

    public uint Size => cbSize;

    public IntPtr Hwnd => new IntPtr(hwnd);

    public uint ID => uID;

    public Shell32.NIF Flags => uFlags;

    public uint CallbackMessage => uCallbackMessage;

    public IntPtr Icon => new IntPtr(hIcon);

    public string Tip => szTip;

    public Shell32.NIS State => dwState;

    public Shell32.NIS StateMask => dwStateMask;

    public string Info => szInfo;

    public int TimeoutOrVersion => uTimeoutOrVersion;

    public string InfoTitle => szInfoTitle;

    public Shell32.NIIF InfoFlags => dwInfoFlags;

    public Guid GuidItem => guidItem;

    public IntPtr BalloonIcon => new IntPtr(hBalloonIcon);
}
