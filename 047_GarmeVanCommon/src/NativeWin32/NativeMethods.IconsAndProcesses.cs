using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NativeWin32
{
    /// <summary>The project's own helpers the modules' icon extraction and memory watchdog call (user32, kernel32, ntdll).</summary>
    public static partial class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint PrivateExtractIcons(string szFileName, int nIconIndex, int cxIcon, int cyIcon, IntPtr[] phicon, IntPtr[] piconid, uint nIcons, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetGuiResources")]
        private static extern uint GetGuiResourcesNative(IntPtr hProcess, uint uiFlags);

        /// <summary>Counts the GDI objects and user objects the process holds (0 each when it cannot be opened).</summary>
        public static void GetGuiResources(uint processId, out uint gdiObjects, out uint userObjects)
        {
            gdiObjects = userObjects = 0;
            var handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (handle == IntPtr.Zero)
                return;
            try
            {
                gdiObjects = GetGuiResourcesNative(handle, 0);
                userObjects = GetGuiResourcesNative(handle, 1);
            }
            finally
            {
                CloseHandle(handle);
            }
        }
    }

    /// <summary>Finds the process that started another one (ntdll's basic process information).</summary>
    public static class ParentProcessUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

        /// <summary>The parent of the process with this id, or null when it has exited.</summary>
        public static Process GetParentProcess(int id)
        {
            using var process = Process.GetProcessById(id);
            var info = new PROCESS_BASIC_INFORMATION();
            var status = NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _);
            if (status != 0)
                throw new InvalidOperationException($"NtQueryInformationProcess failed: 0x{status:X8}");
            try
            {
                return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
