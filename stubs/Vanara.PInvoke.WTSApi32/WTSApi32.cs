// Stand-in for the Vanara.PInvoke.WTSApi32 package (not served by NuGet here): the wtsapi32.dll functions,
// structures and handles GarmeVan calls, declared with DllImport as the real wrapper does, and the wer.dll
// exclusion list functions. On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static class WTSApi32
    {
        private const string Lib = "wtsapi32.dll";

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "WTSOpenServerW")]
        public static extern SafeHWTSSERVER WTSOpenServer(string pServerName);

        [DllImport(Lib, SetLastError = true)]
        private static extern void WTSCloseServer(IntPtr hServer);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "WTSEnumerateSessionsW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSEnumerateSessions(HWTSSERVER hServer, uint Reserved, uint Version, out SafeWTSMemoryHandle ppSessionInfo, out uint pCount);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "WTSQuerySessionInformationW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WTSQuerySessionInformation(HWTSSERVER hServer, uint SessionId, WTS_INFO_CLASS WTSInfoClass, out SafeWTSMemoryHandle ppBuffer, out uint pBytesReturned);

        [DllImport(Lib)]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram, WTSApplicationName, WTSWorkingDirectory, WTSOEMId, WTSSessionId, WTSUserName,
            WTSWinStationName, WTSDomainName, WTSConnectState, WTSClientBuildNumber, WTSClientName,
        }

        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive, WTSConnected, WTSConnectQuery, WTSShadow, WTSDisconnected, WTSIdle, WTSListen, WTSReset, WTSDown, WTSInit,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WTS_SESSION_INFO
        {
            public uint SessionId;
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        public struct HWTSSERVER
        {
            private readonly IntPtr handle;
            private HWTSSERVER(IntPtr handle) => this.handle = handle;
            public static readonly HWTSSERVER WTS_CURRENT_SERVER_HANDLE = default;
            public static explicit operator HWTSSERVER(IntPtr handle) => new HWTSSERVER(handle);
        }

        public sealed class SafeHWTSSERVER : SafeHandle
        {
            public SafeHWTSSERVER() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() { WTSCloseServer(handle); return true; }
            public static implicit operator HWTSSERVER(SafeHWTSSERVER server) => (HWTSSERVER)server.handle;
        }

        /// <summary>Memory the WTS functions return, freed with WTSFreeMemory.</summary>
        public sealed class SafeWTSMemoryHandle : SafeHandle
        {
            public SafeWTSMemoryHandle() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() { WTSFreeMemory(handle); return true; }

            public T[] ToArray<T>(int count)
            {
                var result = new T[count];
                int size = Marshal.SizeOf(typeof(T));
                for (int i = 0; i < count; i++)
                    result[i] = (T)Marshal.PtrToStructure(handle + i * size, typeof(T));
                return result;
            }

            /// <summary>The Unicode text in the first <paramref name="byteCount"/> bytes, without its terminator.</summary>
            public string ToString(uint byteCount) => Marshal.PtrToStringUni(handle, (int)byteCount / 2).TrimEnd('\0');
        }
    }

    public static class Wer
    {
        [DllImport("wer.dll", CharSet = CharSet.Unicode)]
        public static extern HRESULT WerAddExcludedApplication(string pwzExeName, [MarshalAs(UnmanagedType.Bool)] bool bAllUsers);

        [DllImport("wer.dll", CharSet = CharSet.Unicode)]
        public static extern HRESULT WerRemoveExcludedApplication(string pwzExeName, [MarshalAs(UnmanagedType.Bool)] bool bAllUsers);
    }
}
