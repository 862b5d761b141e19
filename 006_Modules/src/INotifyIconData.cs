using System;
using Vanara.PInvoke;

internal interface INotifyIconData
{
    uint Size { get; }
    IntPtr Hwnd { get; }
    uint ID { get; }
    Shell32.NIF Flags { get; }
    uint CallbackMessage { get; }
    IntPtr Icon { get; }
    string Tip { get; }
    Shell32.NIS State { get; }
    Shell32.NIS StateMask { get; }
    string Info { get; }
    int TimeoutOrVersion { get; }
    string InfoTitle { get; }
    Shell32.NIIF InfoFlags { get; }
    Guid GuidItem { get; }
    IntPtr BalloonIcon { get; }
}
