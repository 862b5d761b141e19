using System.Diagnostics;

namespace NativeWin32
{
    /// <summary>The project's own token helpers (advapi32).</summary>
    public static partial class TokenUtils
    {
        /// <summary>Enables the named privilege (e.g. SeShutdownPrivilege) in the current process token.</summary>
        public static bool GrantPrivilege(string privilegeName)
        {
            using (var process = Process.GetCurrentProcess())
                return ProcessUtils.EnablePrivilege(privilegeName, process);
        }
    }
}
