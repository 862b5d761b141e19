// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): the user32.dll work-area, icon and
// device-notification declarations the modules call, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SystemParametersInfo(SPI uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SystemParametersInfo(SPI uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);

        public static bool SystemParametersInfo(SPI uiAction, ref RECT value, bool updateUserProfile = false, bool broadcastChange = false)
            => SystemParametersInfo(uiAction, 0, ref value, (updateUserProfile ? 1u : 0u) | (broadcastChange ? 2u : 0u));

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHDEVNOTIFY RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, DEVICE_NOTIFY Flags);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public class SafeHDEVNOTIFY : SafeHandle
        {
            public SafeHDEVNOTIFY() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => UnregisterDeviceNotification(handle);
        }

        public class SafeHICON : SafeHandle
        {
            public SafeHICON(IntPtr preexistingHandle, bool ownsHandle = true) : base(IntPtr.Zero, ownsHandle) => SetHandle(preexistingHandle);
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => DestroyIcon(handle);
        }
    }
}
