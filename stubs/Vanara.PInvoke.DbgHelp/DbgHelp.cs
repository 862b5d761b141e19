// Stand-in for the Vanara.PInvoke.DbgHelp package (not served by NuGet here): the dbghelp.dll
// functions and structures GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class DbgHelp
    {
        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MiniDumpWriteDump(HPROCESS hProcess, uint ProcessId, HFILE hFile, MINIDUMP_TYPE DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallbackParam);

        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MiniDumpWriteDump(HPROCESS hProcess, uint ProcessId, HFILE hFile, MINIDUMP_TYPE DumpType, ref MINIDUMP_EXCEPTION_INFORMATION ExceptionParam, IntPtr UserStreamParam, IntPtr CallbackParam);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            [MarshalAs(UnmanagedType.Bool)] public bool ClientPointers;
        }

        [Flags]
        public enum MINIDUMP_TYPE : uint
        {
            MiniDumpNormal = 0x0,
            MiniDumpWithFullMemory = 0x2,
        }
    }
}
