/*
 * Runs a caller-supplied delegate while a disposable user-context object is alive, then disposes
 * that object whether the delegate returns or throws. The credential overloads build the context
 * from a user name, password and domain. The caller variants build it from the process id of the
 * current client connection, and the principal-context overloads wrap a UserInfo. All methods
 * except RunImpersonatedAsCaller run on a thread-pool thread via Task.Run, so their exceptions
 * arrive through the returned Task.
 */
using JsonRPC;
using GarmeVan.Common.Security;
using GarmeVan.Common.User;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Service.Utils
{
    /// <summary>
    /// Provides functionality to execute a delegate in the context of an specified user
    /// </summary>
    public static class ImpersonationHelper
    {
        #region public methods

        public static Task RunImpersonatedAsync(UserCredentials userCredentials, Action<ImpersonatedUserAccess> action)
        {
            return Task.Run(() =>
            {
                // The context is disposed as soon as the action returns, so any work the action
                // hands it to that continues afterwards would use a disposed object.
                using (var impersonationUtility = new ImpersonatedUserAccess(userCredentials.UserName, userCredentials.Password, userCredentials.Domain))
                {
                    action(impersonationUtility);
                }
            });
        }

        public static Task<T> RunImpersonatedAsync<T>(UserCredentials userCredentials, Func<ImpersonatedUserAccess, T> func)
        {
            return Task.Run(() =>
            {
                using (var impersonationUtility = new ImpersonatedUserAccess(userCredentials.UserName, userCredentials.Password, userCredentials.Domain))
                {
                    return func(impersonationUtility);
                }
            });
        }

        public static Task<T> RunImpersonatedAsCallerAsync<T>(Func<ImpersonatedUserAccess, T> func)
        {
            // Captured on the calling thread before Task.Run, so the pool thread uses this
            // caller's connection rather than whatever Current yields there.
            var currentClientConnection = ClientConnection.Current;

            return Task.Run(() =>
            {
                // The check runs inside the task, so a connection without a process id faults the
                // returned Task instead of throwing at the call site.
                if (!(currentClientConnection is IClientConnectionProcessIdProvider processIdProvider))
                    throw new InvalidOperationException("Cannot impersonate a custom client connection without a process ID");

                using (var impersonationUtility = new ImpersonatedUserAccessFromProcess(processIdProvider.ProcessId))
                {
                    return func(impersonationUtility);
                }
            });
        }

        public static T RunImpersonatedAsCaller<T>(Func<ImpersonatedUserAccess, T> func)
        {
            // In this synchronous variant, the check and the delegate run on the calling thread,
            // and the exception is thrown directly.
            if (!(ClientConnection.Current is IClientConnectionProcessIdProvider processIdProvider))
                throw new InvalidOperationException("Cannot impersonate a custom client connection without a process ID");

            using (var impersonationUtility = new ImpersonatedUserAccessFromProcess(processIdProvider.ProcessId))
            {
                return func(impersonationUtility);
            }
        }

        public static Task RunWithPrincipalContextAsync(UserInfo userInfo, Action<DomainPrincipalContext> action)
        {
            return Task.Run(() =>
            {
                using (var principalContext = new DomainPrincipalContext(userInfo))
                {
                    action(principalContext);
                }
            });
        }

        public static Task<T> RunWithPrincipalContextAsync<T>(UserInfo userInfo, Func<DomainPrincipalContext, T> func)
        {
            return Task.Run(() =>
            {
                using (var principalContext = new DomainPrincipalContext(userInfo))
                {
                    return func(principalContext);
                }
            });
        }

        #endregion
    }
}
