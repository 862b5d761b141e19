// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): the user32.dll functions and
// structures that GarmeVan.UIAutomation and the screen reader call, declared with DllImport as the real
// wrapper does. On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenClipboard(HWND hWndNewOwner);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EmptyClipboard();

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseClipboard();

        [DllImport(Lib)]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport(Lib, CharSet = CharSet.Auto)]
        public static extern uint MapVirtualKey(uint uCode, MAPVK uMapType);

        [DllImport(Lib)]
        public static extern SafeReleaseHDC GetDC(HWND hWnd);

        /// <summary>A window device context, released on dispose.</summary>
        public sealed class SafeReleaseHDC : SafeHDC
        {
            protected override bool ReleaseHandle() => ReleaseDC(HWND.NULL, handle) != 0;
        }

        [DllImport(Lib)]
        private static extern int ReleaseDC(HWND hWnd, IntPtr hDC);

        [DllImport(Lib, SetLastError = true)]
        public static extern HWND SetParent(HWND hWndChild, HWND hWndNewParent);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UpdateLayeredWindow(HWND hWnd, HDC hdcDst, in POINT pptDst, in SIZE psize, HDC hdcSrc, in POINT pptSrc, COLORREF crKey, in Gdi32.BLENDFUNCTION pblend, UpdateLayeredWindowFlags dwFlags);

        [DllImport(Lib, SetLastError = true, EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SystemParametersInfoParam(SPI uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        /// <summary>Sets a system parameter that takes its value in uiParam (a flag or a number).</summary>
        public static bool SystemParametersInfo<T>(SPI uiAction, T value, bool updateUserProfile = false, bool broadcastChange = false)
            => SystemParametersInfoParam(uiAction, Convert.ToUInt32(value), IntPtr.Zero, (updateUserProfile ? 1u : 0u) | (broadcastChange ? 2u : 0u));

        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public LLKHF flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSLLHOOKSTRUCT
        {
            public POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        public enum MAPVK : uint
        {
            MAPVK_VK_TO_VSC = 0,
            MAPVK_VSC_TO_VK = 1,
            MAPVK_VK_TO_CHAR = 2,
            VK_TO_VSC = 0,
            VSC_TO_VK = 1,
        }

        [Flags]
        public enum UpdateLayeredWindowFlags
        {
            ULW_ALPHA = 0x00000002,
        }
    }
}
