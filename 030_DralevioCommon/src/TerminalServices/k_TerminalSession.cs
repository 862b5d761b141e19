using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Dralevio.Common.Diagnostics;
using Dralevio.Common.Security;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.TerminalServices
{
    /// <summary>Connection states of a terminal session, as the terminal services report them.</summary>
    public enum e_SessionConnectionState
    {
        Active = 0,
        Connected,
        ConnectQuery,
        Shadow,
        Disconnected,
        Idle,
        Listen,
        Reset,
        Down,
        Init
    }

    /// <summary>
    /// A Windows terminal session by id: its state and user, its user's token, processes started in
    /// it, and logging its user off.
    /// </summary>
    public class k_TerminalSession
    {
        public k_TerminalSession(int ai_SessionId)
        {
            SessionId = ai_SessionId;
        }

        public int SessionId { get; }

        public e_SessionConnectionState State
        {
            get
            {
                IntPtr lk_Buffer = Query(WtsApi32Lib.WTSConnectState);
                try
                {
                    return (e_SessionConnectionState)Marshal.ReadInt32(lk_Buffer);
                }
                finally
                {
                    WtsApi32Lib.WTSFreeMemory(lk_Buffer);
                }
            }
        }

        /// <summary>The session's user as "DOMAIN\user"; false where no user is logged on.</summary>
        public bool TryGetFullUserName(ref string as_UserName)
        {
            try
            {
                string ls_User = QueryString(WtsApi32Lib.WTSUserName);
                if (string.IsNullOrEmpty(ls_User))
                    return false;
                string ls_Domain = QueryString(WtsApi32Lib.WTSDomainName);
                as_UserName = string.IsNullOrEmpty(ls_Domain) ? ls_User : ls_Domain + "\\" + ls_User;
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>The primary token of the session's user (the caller must run as the local system).</summary>
        public k_AccessToken GetUserToken()
        {
            if (!WtsApi32Lib.WTSQueryUserToken(SessionId, out IntPtr lk_Token))
                throw new Win32Exception();
            return new k_AccessToken(lk_Token);
        }

        /// <summary>
        /// Runs the program in this session on the given desktop, as the session's user where asked
        /// (else with this process' token moved into the session), waits up to the timeout and
        /// returns its exit code; TimeoutException where it is still running.
        /// </summary>
        public int ExecuteProcess(ProcessStartInfo ak_StartInfo, string as_Desktop, bool ab_AsUser, TimeSpan ar_Timeout)
        {
            using (var lk_Token = ab_AsUser ? GetUserToken() : k_Process.GetSystemTokenForSession(SessionId))
            {
                var lr_Info = WtsApi32Lib.StartWithToken((IntPtr)lk_Token, ak_StartInfo, as_Desktop);
                try
                {
                    uint lui_Wait = ar_Timeout < TimeSpan.Zero ? WtsApi32Lib.INFINITE : (uint)ar_Timeout.TotalMilliseconds;
                    if (WtsApi32Lib.WaitForSingleObject(lr_Info.hProcess, lui_Wait) == WtsApi32Lib.WAIT_TIMEOUT)
                        throw new TimeoutException("Process " + ak_StartInfo.FileName + " did not finish in time");
                    if (!WtsApi32Lib.GetExitCodeProcess(lr_Info.hProcess, out int li_ExitCode))
                        throw new Win32Exception();
                    return li_ExitCode;
                }
                finally
                {
                    Kernel32Lib.CloseHandle(lr_Info.hThread);
                    Kernel32Lib.CloseHandle(lr_Info.hProcess);
                }
            }
        }

        public void LogoffUser()
        {
            if (!WtsApi32Lib.WTSLogoffSession(WtsApi32Lib.WTS_CURRENT_SERVER_HANDLE, SessionId, false))
                throw new Win32Exception();
        }

        /// <summary>The ids of the sessions in the active state.</summary>
        public static IEnumerable<int> GetActiveIds()
        {
            if (!WtsApi32Lib.WTSEnumerateSessions(WtsApi32Lib.WTS_CURRENT_SERVER_HANDLE, 0, 1, out IntPtr lk_Buffer, out int li_Count))
                throw new Win32Exception();
            var lk_Ids = new List<int>();
            try
            {
                int li_Size = Marshal.SizeOf(typeof(WtsApi32Lib.WTS_SESSION_INFO));
                for (int i = 0; i < li_Count; i++)
                {
                    var lr_Info = (WtsApi32Lib.WTS_SESSION_INFO)Marshal.PtrToStructure(IntPtr.Add(lk_Buffer, i * li_Size), typeof(WtsApi32Lib.WTS_SESSION_INFO));
                    if (lr_Info.State == (int)e_SessionConnectionState.Active)
                        lk_Ids.Add(lr_Info.SessionId);
                }
            }
            finally
            {
                WtsApi32Lib.WTSFreeMemory(lk_Buffer);
            }
            return lk_Ids;
        }

        public static bool TryGetIdForPhysicalConsole(out int ai_SessionId)
        {
            uint lui_Id = WtsApi32Lib.WTSGetActiveConsoleSessionId();
            ai_SessionId = (int)lui_Id;
            return lui_Id != WtsApi32Lib.INVALID_SESSION_ID;
        }

        public static int GetIdForPhysicalConsole()
        {
            if (!TryGetIdForPhysicalConsole(out int li_Id))
                throw new InvalidOperationException("No session is attached to the physical console");
            return li_Id;
        }

        public static bool TryGetForPhysicalConsole(out k_TerminalSession ak_Session)
        {
            ak_Session = TryGetIdForPhysicalConsole(out int li_Id) ? new k_TerminalSession(li_Id) : null;
            return ak_Session != null;
        }

        public static k_TerminalSession GetForPhysicalConsole()
        {
            return new k_TerminalSession(GetIdForPhysicalConsole());
        }

        private IntPtr Query(int ai_InfoClass)
        {
            if (!WtsApi32Lib.WTSQuerySessionInformation(WtsApi32Lib.WTS_CURRENT_SERVER_HANDLE, SessionId, ai_InfoClass, out IntPtr lk_Buffer, out _))
                throw new Win32Exception();
            return lk_Buffer;
        }

        private string QueryString(int ai_InfoClass)
        {
            IntPtr lk_Buffer = Query(ai_InfoClass);
            try
            {
                return Marshal.PtrToStringUni(lk_Buffer);
            }
            finally
            {
                WtsApi32Lib.WTSFreeMemory(lk_Buffer);
            }
        }
    }
}
