// Stand-in for the Vanara.PInvoke.Magnification package (not served by NuGet here): the magnification.dll
// functions and the MAGTRANSFORM matrix GarmeVan.Magnifier calls, declared with DllImport as the real
// wrapper does. On Linux the calls reach no Windows: that is the host's edge.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class Magnification
    {
        private const string Lib = "magnification.dll";

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagInitialize();

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagUninitialize();

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagSetFullscreenTransform(float magLevel, int xOffset, int yOffset);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagGetFullscreenTransform(out float pMagLevel, out int pxOffset, out int pyOffset);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagSetInputTransform([MarshalAs(UnmanagedType.Bool)] bool fEnabled, in RECT pRectSource, in RECT pRectDest);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagShowSystemCursor([MarshalAs(UnmanagedType.Bool)] bool fShowCursor);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagSetWindowTransform(HWND hwnd, ref MAGTRANSFORM pTransform);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MagSetWindowSource(HWND hwnd, RECT rect);

        /// <summary>The 3x3 transformation matrix of a magnifier control, row by row.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MAGTRANSFORM
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public float[] v;

            public float this[int row, int column]
            {
                get => v[row * 3 + column];
                set => v[row * 3 + column] = value;
            }

            public static MAGTRANSFORM Identity => new MAGTRANSFORM { v = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 } };
        }
    }
}
