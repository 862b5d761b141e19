using System.Runtime.InteropServices;

namespace NativeWin32
{
    /// <summary>The project's own user32 helpers for keyboard state and pointer messages (006 devices).</summary>
    public static partial class NativeMethods
    {
        public enum WindowMessage
        {
            WM_USER = 0x0400
        }

        /// <summary>Pointer messages as the hook forwards them, relative to <see cref="WindowMessage.WM_USER" />.</summary>
        public enum PointerWindowMessage
        {
            WM_NCPOINTERUPDATE = 0x0241,
            WM_NCPOINTERDOWN = 0x0242,
            WM_NCPOINTERUP = 0x0243,
            WM_POINTERUPDATE = 0x0245,
            WM_POINTERDOWN = 0x0246,
            WM_POINTERUP = 0x0247,
            WM_POINTERWHEEL = 0x024E,
            WM_POINTERHWHEEL = 0x024F
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        public static bool IsKeyPressed(int virtualKey)
        {
            return (GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }
    }
}
