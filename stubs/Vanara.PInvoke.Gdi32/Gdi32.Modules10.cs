// Stand-in for the Vanara.PInvoke.Gdi32 package (not served by NuGet here): device contexts, device caps and
// gamma ramps as GarmeVan's display module calls them, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class Gdi32
    {
        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHDC CreateDC(string pwszDriver, string pwszDevice = null, string pszPort = null, IntPtr pdm = default);

        [DllImport(Lib, SetLastError = true)]
        public static extern int GetDeviceCaps(HDC hdc, DeviceCap index);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetDeviceGammaRamp(HDC hdc, ushort[,] lpRamp);

        public enum DeviceCap
        {
            HORZRES = 8,
            VERTRES = 10,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }
    }

    /// <summary>An owned device context, deleted on dispose.</summary>
    public class SafeHDC : SafeHandle
    {
        public SafeHDC() : base(IntPtr.Zero, true) { }
        public SafeHDC(IntPtr preexistingHandle, bool ownsHandle = true) : base(IntPtr.Zero, ownsHandle) => SetHandle(preexistingHandle);
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() => DeleteDC(handle);
        public static implicit operator HDC(SafeHDC h) => h.handle;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);
    }
}
