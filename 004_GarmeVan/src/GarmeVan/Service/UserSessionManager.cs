/*
 * Keeps a cache of Terminal Services session details keyed by session id and answers lookups
 * against it. The constructor enumerates the current sessions through WTS and fills each one, so
 * the cache starts populated. After that, entries change only when a caller invokes
 * FillSessionInfo or RemoveSessionUserInfo. Every read and write of the dictionary locks on the
 * dictionary itself, while the native WTS queries in FillSessionInfo run outside that lock.
 * Lookups by active session or by the configured service user scan the cached values and return
 * null when nothing matches.
 */
using JsonRPC;
using NLog;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vanara.PInvoke;
using static Vanara.PInvoke.WTSApi32;
using WinStation = NativeWin32;

namespace GarmeVan.Service
{
    /// <summary>
    /// Snapshot of one session's user, client name and window station name; UserInfo stays null
    /// when no user name could be read.
    /// </summary>
    public sealed class SessionInfo
    {
        public UserInfo UserInfo;
        public uint SessionId;
        
        /// <summary>
        /// Client and WinStation are filled through out parameters of the query helper, so a failed
        /// query leaves them as empty strings, not null.
        /// </summary>
        public string Client;
        public string WinStation;

        #region constructor

        public SessionInfo(uint sessionId)
        {
            this.SessionId = sessionId;
        }

        #endregion

        #region public method of TostringHelper

        /// <summary>
        /// For logging...
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var session = new StringBuilder();

            // Each optional part is appended only when present: id 2 with client "PC1" and nothing
            // else gives "SessionId: 2, Client: PC1.".
            session.Append($"SessionId: {SessionId}");

            if (!string.IsNullOrEmpty(Client))
                session.Append(", Client: " + Client + ".");

            if (!string.IsNullOrEmpty(WinStation))
                session.Append(", WinStation: " + WinStation + ".");

            if (UserInfo != null)
                session.Append($", User: {UserInfo}");

            return session.ToString().Trim();
        }

        #endregion
    }

    public sealed class UserSessionManager
    {
        private readonly IGarmeVanServiceLogger _logger;
        private readonly IGarmeVanServiceSystem _system;
        /// <summary>
        /// Cache of sessions keyed by id; the dictionary is also the lock object for every access
        /// in this class.
        /// </summary>
        private readonly Dictionary<uint, SessionInfo> _userInfosBySessionId = new Dictionary<uint, SessionInfo>();

        #region ctor and init

        public UserSessionManager(IGarmeVanServiceLogger logger, IGarmeVanServiceSystem system)
        {
            _logger = logger;
            _system = system;
            
            // Init fills the dictionary, which is safe here because field initializers run before
            // the constructor body.
            Init();
        }

        #endregion

        #region public method for gathering info

        public SessionInfo GetSessionInfo(uint sessionId)
        {
            lock (_userInfosBySessionId)
            {
                // TryGetValue leaves sessionInfo null for an unknown id, so callers get null
                // rather than an exception.
                _userInfosBySessionId.TryGetValue(sessionId, out var sessionInfo);

                return sessionInfo;
            }
        }

        public void RemoveSessionUserInfo(uint sessionId)
        {
            lock (_userInfosBySessionId)
            {
                _userInfosBySessionId.Remove(sessionId);
            }
        }

        /// <summary>
        /// Queries the user, domain, client and station names for the id and stores a fresh
        /// SessionInfo, replacing any earlier entry for that id.
        /// </summary>
        public SessionInfo FillSessionInfo(uint sessionId)
        {
            var sessionInfo = new SessionInfo(sessionId);

            // The domain is asked for only when a non-empty user name came back; a failed domain
            // query still yields an empty string, not null.
            if (WTSQuerySessionInformation(sessionId,
                WTSApi32.WTS_INFO_CLASS.WTSUserName, out var userName))
            {
                WTSQuerySessionInformation(sessionId,
                    WTSApi32.WTS_INFO_CLASS.WTSDomainName, out var domain);

                sessionInfo.UserInfo = new UserInfo(userName, domain);
            }

            WTSQuerySessionInformation(sessionId,
                WTSApi32.WTS_INFO_CLASS.WTSClientName, out sessionInfo.Client);
            WTSQuerySessionInformation(sessionId,
                WTSApi32.WTS_INFO_CLASS.WTSWinStationName, out sessionInfo.WinStation);

            lock (_userInfosBySessionId)
            {
                // Removing before adding makes a refill of an id that is already cached replace
                // the entry instead of throwing on the duplicate key.
                _userInfosBySessionId.Remove(sessionId);
                _userInfosBySessionId.Add(sessionId, sessionInfo);
            }

            return sessionInfo;
        }

        public SessionInfo GetActiveUserSessionInfo()
        {
            // Only cached sessions are searched, so the active session is found only if it was
            // filled earlier; otherwise the result is null.
            var activeUserSessionId = WinStation.ProcessUtils.GetActiveSessionId();

            lock (_userInfosBySessionId)
            {
                return _userInfosBySessionId.Values.FirstOrDefault(_ => _.SessionId == activeUserSessionId);
            }
        }

        /// <summary>
        /// Searches for the SessionInfo of a GarmeVan user and returns it.
        /// </summary>
        /// <remarks>There could be more than one GarmeVan user logged in per computer/machine. Return only the first GarmeVan user found.</remarks>
        /// <returns>The SessionInfo of the first GarmeVan user found, or null in case no GarmeVan user is logged in.</returns>
        public SessionInfo GetGarmeVanUserSessionInfo()
        {
            // Read once so the whole search compares against the same credentials; with none
            // configured there is no user to match.
            var garmeVanUserCredentials = _system.GarmeVanUserCredentials;
            if (garmeVanUserCredentials == null)
                return null;

            lock (_userInfosBySessionId)
            {
                return _userInfosBySessionId.Values.FirstOrDefault(_ =>
                {
                    if (_.UserInfo == null)
                        return false;

                    // User names compare case-insensitively, and sessions without user info are
                    // skipped.
                    if (!garmeVanUserCredentials.UserName.Equals(_.UserInfo.UserName, StringComparison.InvariantCultureIgnoreCase))
                        return false;

                    // A null domain on either side stands for the local machine name, so a stored
                    // credential without a domain matches a session whose domain is the machine
                    // name.
                    return (garmeVanUserCredentials.Domain ?? Environment.MachineName)
                        .Equals(_.UserInfo.Domain ?? Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
                });
            }
        }

        #endregion

        #region private methods

        private void Init()
        {
            var logEntry = new StringBuilder("Active user sessions:");
            logEntry.AppendLine();

            // Enumerates sessions on the local server; if the call fails, the cache stays empty
            // and only the heading line is logged.
            if (WTSEnumerateSessions(HWTSSERVER.WTS_CURRENT_SERVER_HANDLE, 0, 1,
                out var pSessionInfo, out var count))
            {
                foreach (var wtsSessionInfo in pSessionInfo.ToArray<WTSApi32.WTS_SESSION_INFO>((int)count))
                {
                    var session = FillSessionInfo(wtsSessionInfo.SessionId);

                    var sessionState = wtsSessionInfo.State.ToString();
                    // For the log line, the state's enum name is shortened by dropping a leading
                    // "Wts" when one is present.
                    if (sessionState.StartsWith("Wts"))
                        sessionState = sessionState.Remove(0, 3);

                    logEntry.AppendLine($"\t{session}. State: {sessionState}.");
                }
            }

            // TrimEnd drops the newline left by the last AppendLine.
            _logger.Verbose(logEntry.ToString().TrimEnd(), EventLoggerNames.WtsApi,
                LogType.FileAndUserLogFile | LogType.Database, null);
        }

        /// <summary>
        /// Queries the session information and returns a string. 
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="wtsInfoClass">The type.</param>
        /// <param name="queriedSessionInformation">The string representative of the queried information.</param>
        /// <returns>True if the information was queried, otherwise false.</returns>
        private static bool WTSQuerySessionInformation(uint sessionId, WTSApi32.WTS_INFO_CLASS wtsInfoClass, out string queriedSessionInformation)
        {
            // Preset to empty so callers receive a non-null string even when the query fails.
            queriedSessionInformation = string.Empty;
            // A zero server handle selects the server the process runs on.
            if (WTSApi32.WTSQuerySessionInformation((HWTSSERVER)IntPtr.Zero, sessionId, wtsInfoClass, out var ppBuffer, out var bytesReturned))
            {
                // Disposing the buffer releases the memory WTS allocated, after its text has been
                // copied into a managed string.
                using (ppBuffer)
                {
                    if (bytesReturned > 0)
                        queriedSessionInformation = ppBuffer.ToString(bytesReturned);
                }
            }

            // Success means a non-empty result, so a session with a blank user name counts as
            // having no user.
            return !string.IsNullOrEmpty(queriedSessionInformation);
        }

        #endregion
    }
}
