using GarmeVan.Configuration;
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconData : INotifyIconData
{
    /// <summary>
    /// The structure's size, in bytes.
    /// </summary>
    public UInt32 cbSize;

    /// <summary>
    /// The window handle that should receive
    /// notifications.
    /// </summary>
    public UInt64 windowHandle;

    /// <summary>
    /// The ID of the icon.  When combined
    /// with the Hwnd, it forms the unique
    /// key for a taskbar icon.
    /// </summary>
    public UInt32 iconId;

    public Shell32.NIF uFlags;

    /// <summary>
    /// Callback message.  Each window
    /// has its own set of messages, starting at hex 0400.
    /// </summary>
    public UInt32 uCallbackMessage;

    /// <summary>
    /// The handle of the icon that the icon
    /// should show regularly.
    /// </summary>
    public UInt64 hIcon;

    /// <summary>
    /// The text to display besides the icon.
    /// Can be null.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string tip;

    public Shell32.NIS dwState;

    /// <summary>
    /// StateMask shows which bits are being set.
    /// </summary>
    public Shell32.NIS dwStateMask;

    /// <summary>
    /// Text of a balloon popup.
    /// Max. 255 chars.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szInfo;

    public Int32 uTimeoutOrVersion;

    /// <summary>
    /// Title used in balloon popup.
    /// Max. 63 chars.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string szInfoTitle;

    /// <summary>
    /// Flags that control the appearance
    /// of the balloon tooltip.
    /// </summary>
    public Shell32.NIIF dwInfoFlags;

    public Guid guidItem;

    public UInt64 hBalloonIcon;

    public UInt32 Size => cbSize;
    public IntPtr Hwnd => new IntPtr((long)windowHandle);
    public UInt32 ID => iconId;
    public Shell32.NIF Flags => uFlags;
    public UInt32 CallbackMessage => uCallbackMessage;
    public IntPtr Icon => new IntPtr((long)hIcon);
    public string Tip => tip;
    public Shell32.NIS State => dwState;
    public Shell32.NIS StateMask => dwStateMask;
    public string Info => szInfo;
    public Int32 TimeoutOrVersion => uTimeoutOrVersion;
    public string InfoTitle => szInfoTitle;
    public Shell32.NIIF InfoFlags => dwInfoFlags;
    public Guid GuidItem => guidItem;
    public IntPtr BalloonIcon => new IntPtr((long) hBalloonIcon);
}
