/*
 * Builds the token-and-profile wrapper from a running process. It opens the process's token with
 * primary, duplicate, impersonate and query rights, wraps it in a WindowsIdentity and passes that
 * to the base Impersonate, which loads the owner's profile. Dispose releases the base resources
 * first, then the identity, the token and the Process.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using Vanara.PInvoke;
using static Vanara.PInvoke.AdvApi32;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.UserEnv;

namespace GarmeVan.Common.Security
{
    public class ImpersonatedUserAccessFromProcess : ImpersonatedUserAccess
    {
        private readonly SafeHTOKEN processToken;
        private readonly WindowsIdentity identity;
        private readonly Process process;

        public ImpersonatedUserAccessFromProcess(int processId)
        {
            process = Process.GetProcessById(processId);
            if (!OpenProcessToken(process.Handle, TokenAccess.TOKEN_ASSIGN_PRIMARY | TokenAccess.TOKEN_DUPLICATE | TokenAccess.TOKEN_IMPERSONATE | TokenAccess.TOKEN_QUERY, out processToken))
            {
                Win32Error.ThrowIfFailed(GetLastError(), string.Format("Opening user Profile of process {0} failed", processId));
            }

            identity = new WindowsIdentity((IntPtr)processToken.DangerousGetHandle());
            Impersonate(identity);
        }

        public override void Dispose()
        {
            base.Dispose();
            identity?.Dispose();
            processToken?.Dispose();
            process?.Dispose();
        }
    }
}
