// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): the accessibility settings
// (sticky, filter, toggle and mouse keys, high contrast) that the shell reads and writes through
// SystemParametersInfo, GetSystemMetrics, GetAsyncKeyState and the low-level keyboard hook flags, declared with DllImport as the real wrapper does. On Linux the calls reach no
// Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [DllImport(Lib)]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        public enum SystemMetric { SM_CLEANBOOT = 67 }

        [DllImport(Lib)]
        public static extern short GetAsyncKeyState(int vKey);

        [Flags]
        public enum LLKHF : uint { LLKHF_EXTENDED = 0x01, LLKHF_INJECTED = 0x10, LLKHF_ALTDOWN = 0x20, LLKHF_UP = 0x80 }

        /// <summary>Reads a structure whose first field is its size (cbSize).</summary>
        public static bool SystemParametersInfo<T>(SPI uiAction, out T value) where T : struct
        {
            value = default;
            return SystemParametersInfoStruct(uiAction, ref value, 0);
        }

        /// <summary>Writes a structure whose first field is its size (cbSize).</summary>
        public static bool SystemParametersInfo<T>(SPI uiAction, ref T value, bool updateUserProfile, bool broadcastChange) where T : struct
            => SystemParametersInfoStruct(uiAction, ref value, (updateUserProfile ? 1u : 0u) | (broadcastChange ? 2u : 0u));

        private static bool SystemParametersInfoStruct<T>(SPI uiAction, ref T value, uint fWinIni) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.WriteInt32(buffer, size);
                var result = SystemParametersInfoParam(uiAction, (uint)size, buffer, fWinIni);
                value = Marshal.PtrToStructure<T>(buffer);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct STICKYKEYS
        {
            public uint cbSize;
            public SKF dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FILTERKEYS
        {
            public uint cbSize;
            public FKF dwFlags;
            public uint iWaitMSec;
            public uint iDelayMSec;
            public uint iRepeatMSec;
            public uint iBounceMSec;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TOGGLEKEYS
        {
            public uint cbSize;
            public TKF dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEKEYS
        {
            public uint cbSize;
            public MKF dwFlags;
            public uint iMaxSpeed;
            public uint iTimeToMaxSpeed;
            public uint iCtrlSpeed;
            public uint dwReserved1;
            public uint dwReserved2;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HIGHCONTRAST
        {
            public uint cbSize;
            public HCF dwFlags;
            public IntPtr lpszDefaultScheme;
        }

        [Flags]
        public enum SKF : uint { SKF_HOTKEYACTIVE = 0x4 }

        [Flags]
        public enum FKF : uint { FKF_HOTKEYACTIVE = 0x4 }

        [Flags]
        public enum TKF : uint { TKF_HOTKEYACTIVE = 0x4 }

        [Flags]
        public enum MKF : uint { MKF_HOTKEYACTIVE = 0x4 }

        [Flags]
        public enum HCF : uint { HCF_HOTKEYACTIVE = 0x4 }
    }
}
