using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// Declarations of the user32.dll functions the library calls.
    /// </summary>
    public static partial class User32Lib
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
    }
}
