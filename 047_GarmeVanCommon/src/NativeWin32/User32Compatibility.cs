using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeWin32
{
    /// <summary>The project's own keyboard-state helpers (user32).</summary>
    public static partial class User32Compatibility
    {
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);
    }
}
