/*
 * Logs off every active Windows session on the local server through the WTS API: it enumerates
 * sessions into a native buffer, steps through that buffer one struct at a time, asks for logoff
 * of each active session, then frees the buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace UpdateNotificator
{
    internal static class NativeWin32
    {
        #region Native method declarations

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSLogoffSession(
            IntPtr hServer,
            int sessionId,
            bool bWait);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern int WTSEnumerateSessions(
            IntPtr hServer,
            int Reserved,
            int Version,
            ref IntPtr ppSessionInfo,
            ref int pCount);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        #endregion

        #region Exposed methods

        public static void LogoutAllUsers()
        {
            var sessionInfoPtr = IntPtr.Zero;
            var count = 0;
            // IntPtr.Zero targets the local server, the API requires Reserved 0 and Version 1, and
            // on success it fills sessionInfoPtr with a buffer of count structs.
            var status = WTSEnumerateSessions(
                IntPtr.Zero,
                0,
                1,
                ref sessionInfoPtr,
                ref count);
            // Stride between structs in the buffer, e.g. 24 bytes in a 64-bit process: int at 0,
            // pointer aligned to 8, enum at 16, padded up to 24.
            var size = Marshal.SizeOf(typeof (WTS_SESSION_INFO));
            var dataPtr = sessionInfoPtr;

            // Zero means enumeration failed, so there is no buffer to walk or free.
            if (status == 0)
            {
                return;
            }

            for (var i = 0; i < count; i++)
            {
                var info = (WTS_SESSION_INFO) Marshal.PtrToStructure(
                    dataPtr,
                    typeof (WTS_SESSION_INFO));

                if (info.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                {
                    // bWait true blocks until this logoff completes before the next session is
                    // read.
                    WTSLogoffSession(IntPtr.Zero, info.SessionID, true);
                }

                dataPtr += size;
            }

            // The buffer is allocated by the WTS API, so it is released with WTSFreeMemory.
            WTSFreeMemory(sessionInfoPtr);
        }

        #endregion

        #region Native structures and enumerations

        /// <summary>
        /// Member order sets the native values from zero upward, so WTSActive is 0 and reordering
        /// would misread session states.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit,
        }

        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Field order and types mirror the native layout, because PtrToStructure reads each entry
        /// of the enumerated buffer field by field.
        /// </summary>
        private struct WTS_SESSION_INFO
        {
            public int SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public string pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;
        }

        #endregion
    }
}
