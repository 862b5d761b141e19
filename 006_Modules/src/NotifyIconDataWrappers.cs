using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

/// <summary>WM_COPYDATA's COPYDATASTRUCT, as the shell sends it with a tray-icon message.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CopyDataStruct
{
    public IntPtr dwData;
    public int cbData;
    public IntPtr lpData;
}

/// <summary>The header that precedes the tray icon's data in the shell's copy.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NotifyIconDataHeader
{
    public uint dwUnknown;
    public uint cbSize;
    public uint dwMessage;
}

/// <summary>The current tray-icon data as the shell copies it (32-bit handles, Unicode texts).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconData3 : INotifyIconData
{
    public uint cbSize;
    public uint hwnd;
    public uint uID;
    public Shell32.NIF uFlags;
    public uint uCallbackMessage;
    public uint hIcon;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string szTip;
    public Shell32.NIS dwState;
    public Shell32.NIS dwStateMask;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string szInfo;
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

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconDataWrapper
{
    public NotifyIconDataHeader header;
    public NotifyIconData3 nid;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconDataWrapperV3
{
    public NotifyIconDataHeader header;
    public NotifyIconData2 nid;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconDataWrapperV2
{
    public NotifyIconDataHeader header;
    public NotifyIconData nid;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct NotifyIconDataWrapperV1
{
    public NotifyIconDataHeader header;
    public NotifyIconDataStruct nid;
}
