// Stand-in for the Linearstar.Windows.RawInput package (not served by NuGet here): registering for raw
// keyboard/mouse input on a window and reading a WM_INPUT handle, declared as user32 P/Invoke; on Linux
// the call reaches no Windows (host's edge).
using System;
using System.Runtime.InteropServices;
using Linearstar.Windows.RawInput.Native;

namespace Linearstar.Windows.RawInput
{
    public enum HidUsageAndPage : uint
    {
        Mouse = 0x00010002,
        Keyboard = 0x00010006,
    }

    [Flags]
    public enum RawInputDeviceFlags : uint
    {
        None = 0,
        Remove = 0x1,
        InputSink = 0x100,
    }

    public static class RawInputDevice
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTDEVICE
        {
            public ushort usUsagePage;
            public ushort usUsage;
            public RawInputDeviceFlags dwFlags;
            public IntPtr hwndTarget;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint count, uint size);

        public static void RegisterDevice(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hwndTarget)
        {
            var device = new RAWINPUTDEVICE { usUsagePage = (ushort)((uint)usageAndPage >> 16), usUsage = (ushort)usageAndPage, dwFlags = flags, hwndTarget = hwndTarget };
            if (!RegisterRawInputDevices(new[] { device }, 1, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE))))
                throw new System.ComponentModel.Win32Exception();
        }

        public static void UnregisterDevice(HidUsageAndPage usageAndPage) => RegisterDevice(usageAndPage, RawInputDeviceFlags.Remove, IntPtr.Zero);
    }

    public abstract partial class RawInputData
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetRawInputData(IntPtr hRawInput, uint command, IntPtr data, ref uint size, uint headerSize);

        /// <summary>Reads the RAWINPUT behind a WM_INPUT lParam: keyboard or mouse data, else null.</summary>
        public static RawInputData FromHandle(IntPtr lParam)
        {
            const uint RID_INPUT = 0x10000003;
            var headerSize = (uint)(8 + 2 * IntPtr.Size);
            uint size = 0;
            GetRawInputData(lParam, RID_INPUT, IntPtr.Zero, ref size, headerSize);
            var buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                if (GetRawInputData(lParam, RID_INPUT, buffer, ref size, headerSize) != size)
                    return null;
                var body = buffer + (int)headerSize;
                switch (Marshal.ReadInt32(buffer))
                {
                    case 0: return new RawInputMouseData((RawMouse)Marshal.PtrToStructure(body, typeof(RawMouse)));
                    case 1: return new RawInputKeyboardData((RawKeyboard)Marshal.PtrToStructure(body, typeof(RawKeyboard)));
                    default: return null;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
