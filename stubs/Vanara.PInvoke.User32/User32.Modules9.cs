// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): the user32.dll functions the 006 devices
// call, declared with DllImport as the real wrapper does. On Linux the calls reach no Windows: that is the host's edge.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);
    }
}
