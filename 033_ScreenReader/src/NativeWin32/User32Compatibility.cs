using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeWin32
{
    /// <summary>
    /// user32.dll functions the screen reader calls directly (on Linux the call reaches no Windows: the host's edge).
    /// </summary>
    internal static class User32Compatibility
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out] StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);
    }
}
