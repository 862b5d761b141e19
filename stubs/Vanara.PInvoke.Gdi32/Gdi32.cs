// Stand-in for the Vanara.PInvoke.Gdi32 package (not served by NuGet here): the gdi32.dll functions and
// structures that GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class Gdi32
    {
        private const string Lib = "gdi32.dll";

        [DllImport(Lib, SetLastError = true)]
        public static extern SafeHDC CreateCompatibleDC(HDC hDC = default);

        [DllImport(Lib, SetLastError = true)]
        public static extern HGDIOBJ SelectObject(HDC hDC, HGDIOBJ h);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(HGDIOBJ hObject);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(HDC hdc);

        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }
    }
}
