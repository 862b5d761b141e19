/*
 * Manages Windows user accounts, the user sessions on this machine and the per-user security
 * policy for a service, and exposes these operations to its clients. Most account operations build
 * a log prefix and run their work through ImpersonationHelper, either in a principal context for
 * account changes or as the impersonated user for registry and file work. Each then attaches
 * ProcessTask for success or failure logging and returns the task to the caller. Each user's
 * security settings are kept as a JSON file named by the user's SID under the
 * Databases/UserPolicies folders of the current directory. Password operations end in
 * ApplyUserCredentials, which updates the service's stored and auto-logon credentials.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Service.Utils;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Vanara.PInvoke;
using static Vanara.PInvoke.WTSApi32;
using DryIoc;
using Microsoft.Win32;
using GarmeVan.Common.User;

namespace GarmeVan.Service.Modules
{
    /// <summary>
    /// All work after construction goes through the injected collaborators; the class holds no
    /// mutable state of its own beyond the audit event subscription list.
    /// </summary>
    public sealed class GarmeVanServiceUsers : IGarmeVanServiceUsers
    {
        #region Private fields

        /// <summary>
        /// Shared serializer used both to load settings files and to write them back through
        /// JObject.FromObject, so reads and writes use the same conventions.
        /// </summary>
        private readonly JsonSerializer _serializer;

        /// <summary>
        /// Used only at the end of ApplySystemSecuritySettings to re-register associations in the
        /// user's registry hive.
        /// </summary>
        private readonly IGarmeVanServiceApplicationEntry _application;

        /// <summary>
        /// Resolved on demand in ApplyUserCredentials to reach IGarmeVanServiceSystem, rather than
        /// injecting that service directly.
        /// </summary>
        private readonly IContainer _container;

        private readonly IGarmeVanServiceLogger _logger;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised through AuditEventRelay while a SystemSecuritySettingsApplicator runs; only
        /// applicators created while this event has a subscriber are connected to it.
        /// </summary>
        public event AuditEventHandler ApplySecuritySettingsAudit;

        #endregion

        #region Constructor

        /// <summary>
        /// The instance registers itself with the message handler before its fields are assigned.
        /// </summary>
        public GarmeVanServiceUsers(IContainer container, IMessageHandler messageHandler,
            IGarmeVanServiceLogger logger, IGarmeVanServiceApplicationEntry application,
            JsonSerializer serializer)
        {
            messageHandler.RegisterInstance(this);

            _serializer = serializer;
            _logger = logger;
            _application = application;
            _container = container;
        }

        #endregion

        #region Implementation of IGarmeVanServiceUsers

        /// <summary>
        /// Works only inside a client call: the current connection must expose the caller's process
        /// ID, because the patcher runs with that process's user access rather than the service
        /// account.
        /// </summary>
        public void ApplyOrRevokePatcher(string backupPath, string patcherFilePath, bool applyPatch)
        {
            // The cast yields null when there is no current connection or when the connection
            // cannot provide a process ID; both cases end in the InvalidOperationException below.
            var userProcess = ClientConnection.Current as IClientConnectionProcessIdProvider;
            if (userProcess != null)
            {
                var processId = userProcess.ProcessId;
                _logger.Info($"ApplyOrRevokePatcher for process id: {processId}", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                // impersonate the calling process which runs in the same user session
                // and gets access to the client user registry
                using (var processImpersonation = new ImpersonatedUserAccessFromProcess(processId))
                {
                    // The patcher is built and used inside the using block, so the impersonation
                    // handle it receives stays valid for the whole apply or revoke and is disposed
                    // afterwards.
                    var patcher = new GarmeVan.Common.Security.Patcher.Patcher(backupPath, patcherFilePath,
                        processImpersonation,
                        _logger);
                    if (applyPatch)
                    {
                        _logger.Info("ApplyPatch " + patcherFilePath, nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                        patcher.ApplyPatch();
                    }
                    else
                    {
                        _logger.Info("RevokePatch " + patcherFilePath, nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                        patcher.RevokePatch();
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("No client connection found!");
            }
        }

        /// <summary>
        /// The timeout is measured from the moment of the call, not from when the background task
        /// starts, so time spent queued on the thread pool also counts.
        /// </summary>
        public Task<string[]> GetLocalMachineUserNames(int timeoutInSeconds)
        {
            var startTime = DateTime.UtcNow;
            return Task.Run(() =>
            {
                var userNames = new List<string>();
                // WQL query limited to accounts whose Domain equals the machine name, so only
                // local accounts are listed and domain accounts are left out.
                using (var searcher = new ManagementObjectSearcher(
                    new SelectQuery("Win32_UserAccount", $"Domain='{Environment.MachineName}'")))
                {
                    using (var collectionEnumerator = searcher.Get().GetEnumerator())
                    {
                        while (collectionEnumerator.MoveNext())
                        {
                            var userAccount = collectionEnumerator.Current;
                            userNames.Add((string)userAccount["Name"]);

                            // The deadline is checked only after each account has been added, so a
                            // timeout discards every name gathered so far and returns an empty
                            // array rather than a partial list; a slow first result can still take
                            // longer than the limit.
                            if (DateTime.UtcNow - startTime > TimeSpan.FromSeconds(timeoutInSeconds))
                            {
                                return Array.Empty<string>();
                            }
                        }
                    }
                }
                return userNames.ToArray();
            });
        }

        /// <summary>
        /// Same timeout rule as GetLocalMachineUserNames: exceeding it returns an empty array, and
        /// the clock starts at the call.
        /// </summary>
        public Task<string[]> GetDomainNames(int timeoutInSeconds)
        {
            var startTime = DateTime.UtcNow;
            return Task.Run(() =>
            {
                var domainNames = new List<string>();
                try
                {
                    // GetCurrentForest throws ActiveDirectoryOperationException on a machine that
                    // is not joined to a domain; the catch below turns that into an empty or
                    // partial result.
                    using (var forest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest())
                    {
                        foreach (var domain in forest.Domains.Cast<System.DirectoryServices.ActiveDirectory.Domain>())
                        {
                            domainNames.Add(domain.Name);
                            // Each Domain object is disposed as soon as its name has been read,
                            // because the loop holds only the name.
                            domain.Dispose();

                            if (DateTime.UtcNow - startTime > TimeSpan.FromSeconds(timeoutInSeconds))
                            {
                                return Array.Empty<string>();
                            }
                        }
                    }
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException)
                {
                }

                // Reached both on normal completion and after the Active Directory exception, so a
                // failure part way through returns the domains found before it.
                return domainNames.ToArray();
            });
        }

        /// <summary>
        /// Compares against the sessions on this machine only, using UserInfo.IsSameUser for each
        /// entry; false when no session matches or when session enumeration failed.
        /// </summary>
        public bool CheckIsUserLoggedIn(UserInfo userInfo)
        {
            var sessions = GetUserSessions();
            return sessions.Any(userInfo.IsSameUser);
        }

        /// <summary>
        /// Gathers one UserInfo for every session on the given server that has both a user name and
        /// a domain name; sessions without a logged-on user, which return empty strings, are left
        /// out.
        /// </summary>
        private static List<UserInfo> GetUserSessions(string server)
        {
            var activeSessions = new List<UserInfo>();
            using (var hServer = Vanara.PInvoke.WTSApi32.WTSOpenServer(server))
            {
                try
                {
                    //get all wts sessions
                    if (Vanara.PInvoke.WTSApi32.WTSEnumerateSessions(hServer, 0, 1, out var wtsSInfo, out var pCount))
                    {
                        //loop through the wts sessions
                        using (var pwSessionInfo = wtsSInfo)
                        {
                            // pCount is the number of WTS_SESSION_INFO entries in the native
                            // buffer, which is disposed when the enclosing using block ends.
                            foreach (var sessionInfo in pwSessionInfo.ToArray<WTS_SESSION_INFO>((int)pCount))
                            {
                                //get session user name
                                if (Vanara.PInvoke.WTSApi32.WTSQuerySessionInformation(hServer, sessionInfo.SessionId, 
                                        WTS_INFO_CLASS.WTSUserName, out var userNameBuffer,
                                        out var userNameBytes))
                                {
                                    string userName;
                                    using (var pwSessionUser = userNameBuffer)
                                    {
                                        // The string is read from the native buffer before it is
                                        // disposed; only the copied string is used after that.
                                        userName = pwSessionUser.ToString(userNameBytes);
                                    }
                                    
                                    //get session user domain
                                    if (Vanara.PInvoke.WTSApi32.WTSQuerySessionInformation(hServer, sessionInfo.SessionId, WTS_INFO_CLASS.WTSDomainName,
                                            out var userDomainBuffer, out var userDomainBytes))
                                    {
                                        string domainName;
                                        using(var pwSessionDomainName = userDomainBuffer)
                                        {
                                            domainName = pwSessionDomainName.ToString(userDomainBytes);
                                        }
                                        
                                        //add user session to users list
                                        if (!string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(userName))
                                        {
                                            // A UserInfo constructor that rejects the name pair
                                            // only skips that session, so one bad entry does not
                                            // lose the others.
                                            try
                                            {
                                                var userInfo = new UserInfo(userName, domainName);
                                                activeSessions.Add(userInfo);
                                            }
                                            catch
                                            {
                                                //do not add invalid user info to the list
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Any other failure, including failing to open the server, is swallowed by the outer
            // catch, so the caller gets whatever sessions were collected before it, possibly none.
            return activeSessions;
        }

        private static List<UserInfo> GetUserSessions()
        {
            return GetUserSessions(Environment.MachineName);
        }

        /// <summary>
        /// Deletes in this order: the user's stored security settings file, then the account, then
        /// the profile folder if requested. A missing account fails with InvalidCredentials before
        /// anything is removed.
        /// </summary>
        public Task DeleteUser(UserCredentials userCredentials, bool deleteUserProfileFolder)
        {
            var logPrefix = $"Deleting user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                var user = domain.GetUser(userCredentials.UserName);
                if (user == null)
                {
                    throw new InvalidOperationException(Strings.InvalidCredentials);
                }

                // The profile directory is looked up while the account still exists, because the
                // account is deleted before the folder is removed.
                string userProfileDirectory = deleteUserProfileFolder ? DomainPrincipalContext.GetUserProfileDirectory(user) : null;

                _logger.Info(logPrefix + " Deleting ssd file ...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

                // Same SID-based path that ApplySystemSecuritySettings writes, so a deleted user
                // leaves no stored settings behind.
                var ssdFilePath = Path.Combine(Directory.GetCurrentDirectory(),
                    ApplicationDataTypes.Databases,
                    ApplicationDataTypes.UserPolicies,
                    user.Sid.Value + ApplicationDataTypes.SystemSecuritySettings);

                if (File.Exists(ssdFilePath))
                {
                    File.Delete(ssdFilePath);
                }

                _logger.Info(logPrefix + " Deleting user...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                user.Delete();
                if (userProfileDirectory != null)
                {
                    _logger.Info(logPrefix + " Cleanup user profile...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

                    DomainPrincipalContext.DeleteProfileFolder(new DirectoryInfo(userProfileDirectory));
                }
            });

            // ProcessTask only logs; the caller still receives the original task and sees any
            // exception when awaiting it.
            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Creates the account with a fixed description; an existing name fails the task with
        /// UserWithNameAlreadyExists and makes no change.
        /// </summary>
        public Task CreateUser(UserCredentials userCredentials)
        {
            var logPrefix = $"Create user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                if (domain.IsUserExisting(userCredentials.UserName))
                {
                    throw new InvalidOperationException(Strings.UserWithNameAlreadyExists);
                }

                domain.CreateUser(userCredentials.UserName, userCredentials.Password, "GarmeVan user");
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Fails with InvalidCredentials when the account does not exist; otherwise the task's
        /// result is the display name read through the principal context.
        /// </summary>
        public Task<string> GetDisplayName(UserCredentials userCredentials)
        {
            var logPrefix = $"Getting display name from user credentials: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                if (!domain.IsUserExisting(userCredentials.UserName))
                {
                    throw new InvalidOperationException(Strings.InvalidCredentials);
                }

                return domain.GetDisplayName(userCredentials.UserName);
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Renames only the display name of an existing account; a missing account fails the task
        /// with InvalidCredentials.
        /// </summary>
        public Task ChangeDisplayName(UserCredentials userCredentials, string newDisplayName)
        {
            var logPrefix = $"Change user display name from user credentials: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                if (!domain.IsUserExisting(userCredentials.UserName))
                {
                    throw new InvalidOperationException(Strings.InvalidCredentials);
                }

                domain.ChangeDisplayName(userCredentials.UserName, newDisplayName);
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Uses userCredentials.Password as the old password, so the change fails when that
        /// password is wrong. After a successful change the new password is pushed into stored
        /// settings.
        /// </summary>
        public Task ChangePassword(UserCredentials userCredentials, string newPassword)
        {
            var logPrefix = $"Change password for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                if (!domain.IsUserExisting(userCredentials.UserName))
                {
                    throw new InvalidOperationException(Strings.InvalidCredentials);
                }

                domain.ChangePassword(userCredentials.UserName, userCredentials.Password, newPassword);
                // The new credentials keep the user name and domain, so IsSameUser in
                // ApplyUserCredentials can still match them against the stored credentials.
                var newUserCredentials = new UserCredentials(userCredentials.UserName, newPassword,
                    userCredentials.Domain);

                ApplyUserCredentials(newUserCredentials);
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Only credentials that belong to the same user are replaced; other stored credentials are
        /// left alone.
        /// </summary>
        private void ApplyUserCredentials(UserCredentials newUserCredentials)
        {
            var system = _container.Resolve<IGarmeVanServiceSystem>();

            // Update user settings for GarmeVan
            UserCredentials userCredentials = system.GarmeVanUserCredentials;
            // Replaces the stored service credentials only when they refer to this user, so
            // changing another account's password does not overwrite them.
            if (newUserCredentials.IsSameUser(userCredentials))
            {
                system.GarmeVanUserCredentials = newUserCredentials;
            }

            // Update user settings for Auto logon
            UserCredentials autoLogonUserCredentials = system.AutoLogonUserCredentials;
            // Auto-logon is switched off and on again with the new credentials so that it stops
            // using the old password.
            if (newUserCredentials.IsSameUser(autoLogonUserCredentials))
            {
                system.DisableAutoLogon();
                system.EnableAutoLogon(newUserCredentials);
            }
        }

        /// <summary>
        /// Unlike ChangePassword, this sets the password without needing the old one; the stored
        /// credentials are then updated in the same way.
        /// </summary>
        public Task SetPassword(UserCredentials userCredentials, string newPassword)
        {
            var logPrefix = $"Set password for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials, domain =>
            {
                if (!domain.IsUserExisting(userCredentials.UserName))
                {
                    throw new InvalidOperationException(Strings.InvalidCredentials);
                }

                domain.SetPassword(userCredentials.UserName, newPassword);

                var newUserCredentials = new UserCredentials(userCredentials.UserName, newPassword, userCredentials.Domain);

                ApplyUserCredentials(newUserCredentials);
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Changes no password on the account: it checks that newPassword is the user's current
        /// password and then stores it, for when the password was changed outside this service.
        /// </summary>
        public async Task ProvidePassword(UserCredentials userCredentials, string newPassword)
        {
            var logPrefix = $"Provide password for user: {userCredentials}";

            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            // The supplied password replaces the one in userCredentials for verification, so the
            // check covers the password being provided, not the old one.
            var newUserCredentials = new UserCredentials(userCredentials.UserName, newPassword, userCredentials.Domain);
            try
            {
                // An invalid result is turned into an exception whose message joins
                // InvalidCredentials, the verification reason and a manual hint; the catch below
                // logs it and rethrows.
                var verificationResult = await VerifyCredentials(newUserCredentials).ConfigureAwait(false);
                if (!verificationResult.Valid)
                {
                        throw new InvalidOperationException(Strings.InvalidCredentials + verificationResult.InvalidReason + Strings.ProvidePasswordManualHint);
                }

                // The principal context is opened with the original credentials; only
                // ApplyUserCredentials runs inside it.
                await ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials,
                    domain => { ApplyUserCredentials(newUserCredentials); }).ConfigureAwait(false);

                _logger.Info(logPrefix + " done", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
            }
            catch (Exception exc)
            {
                _logger.Error(string.Format(Strings.LogPrefixThrowsExceptionFormat, logPrefix, exc), nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                throw;
            }
        }

        /// <summary>
        /// Loads the defaults while impersonating the user, so SystemSecuritySettingsDefaultsLoader
        /// can read that user's own environment.
        /// </summary>
        public Task<SystemSecuritySettings> GetDefaultSystemSecuritySettings(UserCredentials userCredentials)
        {
            var logPrefix = $"GetDefaultSystemSecuritySettings for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunImpersonatedAsync(userCredentials,
                userAccess => new SystemSecuritySettingsDefaultsLoader(userAccess, _serializer).Settings);

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// The file is found by the SID of the impersonated user rather than by the given name, so
        /// a user with no stored settings fails the task with FileNotFoundException.
        /// </summary>
        public Task<SystemSecuritySettings> GetSystemSecuritySettings(UserCredentials userCredentials)
        {
            var logPrefix = $"Getting system security settings for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunImpersonatedAsync(userCredentials,
                matchedUserAccess =>
                {
                    // Matches the path written by ApplySystemSecuritySettings and removed by
                    // DeleteUser.
                    var settingsFilePath = Path.Combine(Directory.GetCurrentDirectory(),
                        ApplicationDataTypes.Databases,
                        ApplicationDataTypes.UserPolicies,
                        matchedUserAccess.UserSid.Value + ApplicationDataTypes.SystemSecuritySettings);

                    if (!File.Exists(settingsFilePath))
                    {
                        throw new FileNotFoundException(Strings.NoSystemSecuritySettingsFoundForUser);
                    }

                    return SystemSecuritySettings.LoadFromFile(settingsFilePath, _serializer);
                });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Reads stored settings for a SID without impersonation and synchronously, unlike
        /// GetSystemSecuritySettings.
        /// </summary>
        public SystemSecuritySettings GetSystemSecuritySettingsBySid(string sid)
        {
            var logPrefix = $"Getting system security settings for user sid: {sid}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            // Rejects SIDs with characters not allowed in file names, or with "..", so the value
            // cannot point outside the settings folder; a null SID skips this check and
            // interpolates as an empty string.
            if (sid != null && (sid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || sid.Contains("..")))
            {
                throw new ArgumentException("Invalid user sid.", nameof(sid));
            }

            // With a null SID the file name is just the settings suffix, which normally does not
            // exist and ends in FileNotFoundException.
            var settingsFilePath = Path.Combine(Directory.GetCurrentDirectory(),
                ApplicationDataTypes.Databases,
                ApplicationDataTypes.UserPolicies,
                $"{sid}{ApplicationDataTypes.SystemSecuritySettings}");

            if (!File.Exists(settingsFilePath))
            {
                throw new FileNotFoundException(Strings.NoSystemSecuritySettingsFoundForUser);
            }

            return SystemSecuritySettings.LoadFromFile(settingsFilePath, _serializer);
        }

        /// <summary>
        /// Applies newSettings to the user and records them, or removes the record when newSettings
        /// is null. It then creates the shortcut, sets file associations, writes the shell policy
        /// value and re-registers associations, all in the impersonated user's registry.
        /// </summary>
        public Task ApplySystemSecuritySettings(UserCredentials userCredentials, SystemSecuritySettings newSettings)
        {
            var logPrefix = $"Apply system security settings for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunImpersonatedAsync(userCredentials, matchedUserAccess =>
            {
                // With no stored file the applicator compares against the Unprotected settings, so
                // a first apply treats the user as having no previous restrictions.
                var prevSettings = SystemSecuritySettings.Unprotected;

                // load the previous system security setting
                var prevSsdFilePath = Path.Combine(Directory.GetCurrentDirectory(),
                    ApplicationDataTypes.Databases,
                    ApplicationDataTypes.UserPolicies,
                    matchedUserAccess.UserSid.Value + ApplicationDataTypes.SystemSecuritySettings);

                if (File.Exists(prevSsdFilePath))
                {
                    // load the previous system security setting
                    prevSettings = SystemSecuritySettings.LoadFromFile(prevSsdFilePath, _serializer);
                }

                // Apply new system security settings
                var settingsApplicator =
                    new SystemSecuritySettingsApplicator(newSettings, prevSettings, matchedUserAccess);
                // Subscribing only when someone listens avoids relaying events nobody receives; a
                // handler added later does not see this applicator's events.
                if (ApplySecuritySettingsAudit != null)
                {
                    settingsApplicator.Audit += AuditEventRelay;
                }

                // Settings are applied before the file is written, so an exception here leaves the
                // previous file in place and the next apply still compares against it.
                settingsApplicator.Apply();

                // store new system security setting, or delete setting file if reset to default
                if (newSettings != null)
                {
                    // The folder is created on demand because the first user to receive settings
                    // may find no database folder yet.
                    var databaseDirectory = Path.Combine(Directory.GetCurrentDirectory(),
                        ApplicationDataTypes.Databases,
                        ApplicationDataTypes.UserPolicies);

                    Directory.CreateDirectory(databaseDirectory);
                    var ssdFilePath = Path.Combine(databaseDirectory, matchedUserAccess.UserSid.Value + ApplicationDataTypes.SystemSecuritySettings);
                    
                    File.WriteAllText(ssdFilePath, JObject.FromObject(newSettings, _serializer).ToString());
                }
                else if (File.Exists(prevSsdFilePath))
                {
                    File.Delete(prevSsdFilePath);
                }

                // The shortcut goes into the folder that the host-file macro expands to for this
                // user; an existing shortcut there is kept.
                CreateUserShortcut(MacroResolver.Expand(MacroResolver.DefaultHostFilePathMacro, 
                    matchedUserAccess));

                // Update file associations
                SetUserFileAssociations(matchedUserAccess.UserRegistry);

                _logger.Info("Removing GarmeVan policy for shell application ...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                
                // With false the DisallowRun value is written as 1, since SetRestrictShellOnly
                // stores 1 for a false argument and 0 for a true one.
                SetRestrictShellOnly(matchedUserAccess.UserRegistry, false);

                // Re-register SK Associations
                _application.RegisterAssociations(matchedUserAccess.UserRegistry);
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// A null shellPath removes the user's shell value and so restores the default; an empty
        /// string is not null and is written as an empty value, although it is logged as
        /// "(default)".
        /// </summary>
        public Task SetSystemShell(UserCredentials userCredentials, string shellPath)
        {
            var shellName = string.IsNullOrEmpty(shellPath) ? "(default)" : shellPath;
            var logPrefix = $"Set system shell for user: {userCredentials} to: {shellName}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunImpersonatedAsync(userCredentials, matchedUserAccess =>
            {
                using (var regKey = matchedUserAccess.UserRegistry.CreateSubKey(AppSecurity.Policies.SystemShellKey))
                {
                    if (regKey != null)
                    {
                        // Checking that the value exists before deleting avoids the exception
                        // DeleteValue throws for a missing value.
                        if (shellPath != null)
                        {
                            regKey.SetValue(AppSecurity.Policies.SystemShellValue, shellPath, RegistryValueKind.String);
                        }
                        else if (regKey.GetValue(AppSecurity.Policies.SystemShellValue) != null)
                        {
                            regKey.DeleteValue(AppSecurity.Policies.SystemShellValue);
                        }

                        regKey.Close();
                    }
                }

                // The impersonated user's registry root is closed explicitly once the shell key
                // has been written.
                matchedUserAccess.UserRegistry.Close();
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// The task's result is null when either the policy key or the value is missing, or when
        /// the value is not a string.
        /// </summary>
        public Task<string> GetSystemShell(UserCredentials userCredentials)
        {
            var logPrefix = $"Getting system shell for user: {userCredentials}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = ImpersonationHelper.RunImpersonatedAsync<string>(userCredentials, matchedUserAccess =>
            {
                using (var regKey = matchedUserAccess.UserRegistry.OpenSubKey(AppSecurity.Policies.SystemShellKey))
                {
                    if (regKey == null)
                    {
                        return null;
                    }

                    // DoNotExpandEnvironmentNames returns an expandable string as stored, with its
                    // %VARIABLE% references left in, so the value read matches what SetSystemShell
                    // wrote.
                    return regKey.GetValue(AppSecurity.Policies.SystemShellValue, null,
                        RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                }
            });

            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Relay audit event
        /// </summary>
        /// <param name="args"></param>
        private void AuditEventRelay(AuditEventArgs args)
        {
            // Handlers may be removed between subscription and raising, so the null check stops a
            // NullReferenceException after the last handler unsubscribes.
            if (ApplySecuritySettingsAudit == null)
                return;
            
            ApplySecuritySettingsAudit(args);
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists and creates it otherwise, so this works for
        /// users who have never had the policy key.
        /// </summary>
        private void SetRestrictShellOnly(RegistryKey userRegistry, bool isEnabled)
        {
            using (var regKey = userRegistry.CreateSubKey(AppSecurity.Policies.RestrictAppOnly))
            {
                // The value written is the inverse of isEnabled: false gives 1 and true gives 0.
                regKey.SetValue(AppSecurity.Policies.DisallowRun, (!isEnabled ? 1 : 0));
            }
        }

        /// <summary>
        /// Set file associations for active user session
        /// </summary>
        /// <param name="userRegistry"></param>
        private void SetUserFileAssociations(RegistryKey userRegistry)
        {
            // Writes the flags value, the extension list and the enabled flag under the user's
            // file association policy key, creating the key when it is missing.
            using (var regKey = userRegistry.CreateSubKey(AppSecurity.Policies.FileAssociationKey))
            {
                regKey.SetValue(AppSecurity.Policies.FileAssociationFlags, 262144);
                regKey.SetValue(AppSecurity.Policies.FileAssociationExtensionsValue, AppSecurity.Policies.FileAssociationExtensions);
                regKey.SetValue(AppSecurity.Policies.FileAssociationEnabled, 1);
            }
        }

        /// <summary>
        /// Creates a shortcut to the application in the given directory if it does not exist yet
        /// </summary>
        /// <param name="directoryPath"></param>
        private void CreateUserShortcut(string directoryPath)
        {
            _logger.Info("Creating shortcut...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var targetPath = Path.Combine(Directory.GetCurrentDirectory(), ApplicationDataTypes.ShortcutTargetFileName);
            var shortcutPath = Path.Combine(directoryPath, ApplicationDataTypes.ShortcutFileName);
            // The existing-shortcut check makes repeated applies harmless: a shortcut the user has
            // already got, possibly edited, is never overwritten.
            if (File.Exists(shortcutPath))
            {
                return;
            }

            // WshShell is a COM object; CreateShortcut only prepares the link in memory, and
            // nothing is written to disk until Save is called.
            var shell = new IWshRuntimeLibrary.WshShell();
            var shortcut = shell.CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
            shortcut.Arguments = ApplicationDataTypes.ShortcutArguments;
            shortcut.TargetPath = targetPath;
            shortcut.WindowStyle = 1;
            shortcut.WorkingDirectory = Directory.GetCurrentDirectory();
            shortcut.IconLocation = targetPath;
            shortcut.Save();
        }

        #endregion Implementation of IGarmeVanServiceUsers

        #region Private Functions

        /// <summary>
        /// The continuation adds logging only; it neither changes nor observes-and-hides the
        /// outcome for callers, who still await the original task.
        /// </summary>
        private void ProcessTask(Task task, string logPrefix)
        {
            task.ContinueWith(t =>
            {
                if (task.IsFaulted)
                {
                    _logger.Error(string.Format(Strings.LogPrefixThrowsExceptionFormat, logPrefix, task.Exception), nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                }
                else
                {
                    _logger.Info(logPrefix + " done", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                }
            });
        }

        #endregion Private Functions

        /// <summary>
        /// Verifies the credentials.
        /// </summary>
        /// <param name="userCredentials">The user credentials.</param>
        /// <returns></returns>
        public async Task<CredentialsVerificationResult> VerifyCredentials(UserCredentials userCredentials)
        {
            // A null credentials object is logged as "(null)" instead of throwing, and
            // VerifyCredentialsInternal then returns an invalid result for it.
            var logPrefix = "Verifying credentials of user: " + (userCredentials == null ? "(null)" : userCredentials.ToString());
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
            var result = await VerifyCredentialsInternal(userCredentials).ConfigureAwait(false);

            if (!result.Valid)
            {
                _logger.Error($"{logPrefix} Invalid: {result.InvalidReason}", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
            }
            else
            {
                _logger.Info($"{logPrefix} ({result.Valid})", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
            }

            return result;
        }

        /// <summary>
        /// A null userInfo gives false straight away without opening a principal context.
        /// </summary>
        public Task<bool> UserExists(UserInfo userInfo)
        {
            var logPrefix = $"Checking if user exists: {(userInfo == null ? "(null)" : userInfo.ToString())}";
            _logger.Info(logPrefix + "...", nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);

            var task = userInfo == null ? Task.FromResult(false) : ImpersonationHelper.RunWithPrincipalContextAsync(userInfo, domain => domain.IsUserExisting(userInfo.UserName));
            ProcessTask(task, logPrefix);

            return task;
        }

        /// <summary>
        /// Verifies credentials as harsh as possible by using all different context option combinations.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="userCredentials">The user credentials.</param>
        /// <returns></returns>
        private CredentialsVerificationResult VerifyCredentialsAllCombinations(
            DomainPrincipalContext domain, UserCredentials userCredentials)
        {
            // Holds the last exception to report; a later attempt that completes without throwing
            // resets it to null, so only the final outcome decides the reason.
            Exception lastException = null;
            var validated = false;

            // The options are tried in order, and the loop stops at the first attempt that either
            // completes or fails with an error other than ArgumentException.
            foreach (var validationContextOption in GetOrderedContextOptionCombinations(domain.PrincipalContext))
            {
                if (TryValidatingWithContextOption(validationContextOption, ref lastException, out validated))
                {
                    break;
                }
            }

            var returnValue = new CredentialsVerificationResult {Valid = validated};
            // Invalid with no recorded exception, for example when every option was skipped for
            // negotiate mode or there were no options, gives an empty reason; valid gives null.
            returnValue.InvalidReason = lastException?.Message?.Trim() ?? (validated ? null : string.Empty);
            
            return returnValue;

            // Returns true to stop the loop; success holds the ValidateCredentials result, which
            // can be false even when the call completes.
            bool TryValidatingWithContextOption(ContextOptions contextOptions, ref Exception exception, out bool success)
            {
                var shouldExitLoop = false;

                success = false;

                var contextOptionString = contextOptions.ToString();
                try
                {
                    _logger.Info($"Validating credentials with options: {contextOptionString}...",
                        nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                    success =
                        domain.PrincipalContext.ValidateCredentials(userCredentials.UserName, userCredentials.Password,
                            contextOptions);

                    // A completed call ends the search even when it returns false, because the
                    // server has answered for these credentials.
                    exception = null;
                    shouldExitLoop = true;
                }
                catch (ArgumentException argumentException)
                {
                    // The user name specified by principal cannot use Negotiate mode, and credentials were not provided. Choose another mode, or provide a user name and password.
                    const string negotiateExceptionSubstring =
                        "can not use negotiate mode, and credentials were not provided";
                    // The negotiate-mode ArgumentException only means this option set does not
                    // suit the account, so it is not recorded; other ArgumentExceptions are
                    // recorded, but the loop still goes on to the next option.
                    if (!argumentException.Message.Contains(negotiateExceptionSubstring))
                    {
                        exception = argumentException;
                    }

                    success = false;
                }
                catch (Exception e)
                {
                    // Any other exception ends the search, and its message becomes the invalid
                    // reason.
                    exception = e;
                    success = false;
                    shouldExitLoop = true;
                }

                return shouldExitLoop;
            }
        }

        /// <summary>
        /// Builds the list of option sets to try: the context's own options first when they are
        /// set, then other valid combinations that suit the context type.
        /// </summary>
        private ContextOptions[] GetOrderedContextOptionCombinations(PrincipalContext principalContext)
        {
            var possibleCombinations = new HashSet<ContextOptions>();
            var definedOptions = (ContextOptions[]) Enum.GetValues(typeof(ContextOptions));
            // Each bit of combination selects one defined enum value by index, so counting from 1
            // to 2^n − 1 visits every non-empty subset; for example combination 5 (binary 101) ORs
            // definedOptions[0] and definedOptions[2].
            var setupBitCombinationCount = 1 << definedOptions.Length;
            for (var combination = 1; combination < setupBitCombinationCount; combination++)
            {
                ContextOptions option = 0;
                for (var i = 0; i < definedOptions.Length; i++)
                {
                    if ((combination & (1 << i)) != 0)
                        option |= definedOptions[i];
                }

                // Guards against a combination made only of zero-valued enum members, which would
                // OR to no options at all.
                if (option == 0) continue;
                
                // Combinations that ask for Signing without Negotiate are dropped, so they are
                // never tried.
                if ((option & ContextOptions.Signing) == ContextOptions.Signing
                    && (option & ContextOptions.Negotiate) != ContextOptions.Negotiate)
                {
                    continue;
                }

                // The HashSet collapses different subsets that OR to the same flag value into one
                // entry.
                possibleCombinations.Add(option);
            }

            // The context's own options are excluded here because they are put in front separately
            // below; the remaining order is stable because ties are broken by the option name.
            var ordered = possibleCombinations
                .Where(_ => _ != principalContext.Options)
                .OrderByDescending(_ => (_ & ContextOptions.Negotiate) == ContextOptions.Negotiate ? 1 : 0)
                .ThenBy(_ => _.ToString());

            IEnumerable<ContextOptions> combinations;
            // Machine contexts keep only sets that include Negotiate; other contexts keep only
            // sets without it.
            if (principalContext.ContextType == ContextType.Machine)
            {
                combinations = ordered
                    .Where(_ => (_ & ContextOptions.Negotiate) == ContextOptions.Negotiate); // return machine only option bits
            }
            else
            {
                combinations = ordered
                    .Where(_ => (_ & ContextOptions.Negotiate) == 0); // return without machine option bits
            }

            // Zero options are not put in front, so a context with default options tries only the
            // generated combinations.
            if (principalContext.Options != 0)
            {
                combinations = new[] { principalContext.Options }.Concat(combinations);
            }

            return combinations.ToArray();
        }

        /// <summary>
        /// Never throws: a null argument and every exception are turned into an invalid result with
        /// a trimmed message.
        /// </summary>
        private async Task<CredentialsVerificationResult> VerifyCredentialsInternal(UserCredentials userCredentials)
        {
            CredentialsVerificationResult result;
            if (userCredentials == null)
            {
                result = new CredentialsVerificationResult
                    {Valid = false, InvalidReason = "No user credentials provided"};

                return result;
            }

            try
            {
                // Local accounts are checked by trying to impersonate them: if impersonation
                // throws, the catch below reports the reason, and if it succeeds the lambda
                // reports valid.
                if (userCredentials.Domain == Strings.Local)
                {
                    _logger.Info("Verifying credentials for local user. Using impersonation of GarmeVan Service Machine Context...",
                        nameof(GarmeVanServiceUsers), LogType.GarmeVanServicePath);
                    result = await ImpersonationHelper.RunImpersonatedAsync(userCredentials,
                        impersonationContext =>
                        {
                            // Reaching this lambda already proves the password, so no further
                            // check is made on the impersonation context.
                            return new CredentialsVerificationResult() {Valid = true};
                        });

                    return result;
                }

                // Non-local accounts go through every suitable option combination in their
                // principal context.
                result = await ImpersonationHelper.RunWithPrincipalContextAsync(userCredentials,
                    domain => VerifyCredentialsAllCombinations(domain, userCredentials));

                return result;
            }
            catch (AggregateException aggregateException)
            {
                // Flatten merges nested aggregate exceptions into one, whose message becomes the
                // reason.
                result = new CredentialsVerificationResult
                {
                    Valid = false, InvalidReason = aggregateException.Flatten().Message.Trim()
                };

                return result;
            }
            catch (Exception exception)
            {
                result = new CredentialsVerificationResult
                    {Valid = false, InvalidReason = exception.Message.Trim()};

                return result;
            }
        }

        /// <summary>
        /// Runs the profile access check on a thread pool thread, so the caller is not blocked by
        /// file system work.
        /// </summary>
        public Task<ProfileAccessResult> VerifyProfileAccess(UserInfo userInfo)
        {
            return Task.Run(() =>
            {
                return ProfileAccess.VerifyProfileAccess(userInfo);
            });
        }

        /// <summary>
        /// Repairs by granting the user FullControl on the profile through ProfileAccess, off the
        /// calling thread.
        /// </summary>
        public Task<ProfileAccessResult> RepairProfileAccess(UserInfo userInfo)
        {
            return Task.Run(() =>
            {
                return ProfileAccess.AdaptProfileAccess(userInfo, AccessRight.FullControl);
            });
        }
    }
}
