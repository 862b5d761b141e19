/*
 * Hosts the application's runtime lifecycle: the constructor connects two container-resolved
 * message clients to the service side and a watchdog client to the shell, begins the system and
 * default user sessions, and starts a 10-second heartbeat timer. Every exit request goes through
 * Exit, which normalizes the static ExitSettings, tells the shell, and ends the system session.
 * Ending that session drives the rest: its cleanup handler ends the other active sessions and
 * raises Exiting, and its end handler reports success, stops the heartbeat, raises BeforeExit and
 * shuts down the WPF application. Emergency mode, startup progress and the heartbeat timer share
 * one lock through the WithLock helpers, while event subscriptions use lock-free compare-exchange
 * loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using DryIoc;
using JsonRPC;
using NativeWin32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.Progress;
using GarmeVan.Common.User;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Watchdog;
using Vanara.PInvoke;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;
using LogLevel = GarmeVan.Common.Contracts.Logger.LogLevel;

namespace GarmeVan.Runtime
{
    public sealed partial class Runtime : IRuntime, IDisposable
    {
        /// <summary>
        /// Message client for the shell server on loopback port 1357. The constructor starts it
        /// even in emergency mode and takes the IShell proxy from it, so mShell calls are guarded
        /// by mWatchdog.IsStarted elsewhere.
        /// </summary>
        private readonly MessageClient mWatchdog = new PingableMessageClient(global::GarmeVan.Common.Module.MessageServerNames.Shell, "127.0.0.1:1357");

        /// <summary>
        /// Backing delegates for the public events below. Subscriptions change them only through
        /// Interlocked.CompareExchange, and they are raised with ?.Invoke, so raising with no
        /// subscribers does nothing.
        /// </summary>
        private event GarmeVan.Common.Contracts.GarmeVanExitingEventHandler UnmanagedExitingEvent;
        private event GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler UnmanagedBeforeExitEvent;
        private event GarmeVan.Common.Contracts.GarmeVanStartedEventHandler UnmanagedStartedEvent;
        private event StartupProgressChangedEventHandler UnmanagedStartupProgressChangedEvent;
        private event AssociationRequestEventHandler UnmanagedAssociationRequestEvent;
        private event GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler UnmanagedCacheClearStartedEventHandler;
        private event GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler UnmanagedCacheClearFinishedEventHandler;

        /// <summary>
        /// Lock-free accessors: each one reads the current delegate, builds a new combined
        /// delegate, and stores it only if the field still holds what was read.
        /// </summary>
        public event GarmeVan.Common.Contracts.GarmeVanExitingEventHandler Exiting
        {
            add
            {
                GarmeVan.Common.Contracts.GarmeVanExitingEventHandler previousEvent = UnmanagedExitingEvent;
                GarmeVan.Common.Contracts.GarmeVanExitingEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanExitingEventHandler)Delegate.Combine(comparand, value);

                    // If another thread subscribed in between, CompareExchange returns that newer
                    // delegate instead of comparand, and the loop retries on it. Example: A and B
                    // both read null; A stores a; B's exchange returns a, so B loops and stores
                    // a+b rather than overwriting a.
                    previousEvent = Interlocked.CompareExchange(ref UnmanagedExitingEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            // Same loop with Delegate.Remove; removing a handler that was never added yields the
            // same delegate and the exchange succeeds without change.
            remove
            {
                GarmeVan.Common.Contracts.GarmeVanExitingEventHandler previousEvent = UnmanagedExitingEvent;
                GarmeVan.Common.Contracts.GarmeVanExitingEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanExitingEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedExitingEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern as Exiting, over the before-exit delegate, which the
        /// system session's end handler raises.
        /// </summary>
        public event GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler BeforeExit
        {
            add
            {
                GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler previousEvent = UnmanagedBeforeExitEvent;
                GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedBeforeExitEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler previousEvent = UnmanagedBeforeExitEvent;
                GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanBeforeExitEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedBeforeExitEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over the delegate raised by ReportFinishedStartup.
        /// </summary>
        public event GarmeVan.Common.Contracts.GarmeVanStartedEventHandler Started
        {
            add
            {
                GarmeVan.Common.Contracts.GarmeVanStartedEventHandler previousEvent = UnmanagedStartedEvent;
                GarmeVan.Common.Contracts.GarmeVanStartedEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanStartedEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedStartedEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                GarmeVan.Common.Contracts.GarmeVanStartedEventHandler previousEvent = UnmanagedStartedEvent;
                GarmeVan.Common.Contracts.GarmeVanStartedEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (GarmeVan.Common.Contracts.GarmeVanStartedEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedStartedEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over the delegate raised when StartupProgress actually
        /// grows.
        /// </summary>
        public event StartupProgressChangedEventHandler StartupProgressChanged
        {
            add
            {
                StartupProgressChangedEventHandler previousEvent = UnmanagedStartupProgressChangedEvent;
                StartupProgressChangedEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (StartupProgressChangedEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedStartupProgressChangedEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                StartupProgressChangedEventHandler previousEvent = UnmanagedStartupProgressChangedEvent;
                StartupProgressChangedEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (StartupProgressChangedEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedStartupProgressChangedEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over the delegate raised by FireAssociationRequest.
        /// </summary>
        public event AssociationRequestEventHandler AssociationRequest
        {
            add
            {
                AssociationRequestEventHandler previousEvent = UnmanagedAssociationRequestEvent;
                AssociationRequestEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (AssociationRequestEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedAssociationRequestEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                AssociationRequestEventHandler previousEvent = UnmanagedAssociationRequestEvent;
                AssociationRequestEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (AssociationRequestEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedAssociationRequestEvent, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over the delegate raised when CheckForCacheClearance
        /// begins deleting.
        /// </summary>
        public event GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler CacheClearStarted
        {
            add
            {
                GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler previousEvent = UnmanagedCacheClearStartedEventHandler;
                Common.Contracts.GarmeVanCacheClearEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (Common.Contracts.GarmeVanCacheClearEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedCacheClearStartedEventHandler, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                Common.Contracts.GarmeVanCacheClearEventHandler previousEvent = UnmanagedCacheClearStartedEventHandler;
                Common.Contracts.GarmeVanCacheClearEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (Common.Contracts.GarmeVanCacheClearEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedCacheClearStartedEventHandler, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over the delegate raised in CheckForCacheClearance's
        /// finally block.
        /// </summary>
        public event GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler CacheClearFinished
        {
            add
            {
                GarmeVan.Common.Contracts.GarmeVanCacheClearEventHandler previousEvent = UnmanagedCacheClearFinishedEventHandler;
                Common.Contracts.GarmeVanCacheClearEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (Common.Contracts.GarmeVanCacheClearEventHandler)Delegate.Combine(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedCacheClearFinishedEventHandler, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
            remove
            {
                Common.Contracts.GarmeVanCacheClearEventHandler previousEvent = UnmanagedCacheClearFinishedEventHandler;
                Common.Contracts.GarmeVanCacheClearEventHandler comparand;

                do
                {
                    comparand = previousEvent;

                    var newEvent = (Common.Contracts.GarmeVanCacheClearEventHandler)Delegate.Remove(comparand, value);

                    previousEvent = Interlocked.CompareExchange(ref UnmanagedCacheClearFinishedEventHandler, newEvent, comparand);
                }
                while (previousEvent != comparand);
            }
        }

        /// <summary>
        /// Wiring order matters: the message clients must be resolved before any handler or
        /// heartbeat uses them, the watchdog must start before its IShell proxy is taken, and each
        /// session's handlers are attached before that session begins.
        /// </summary>
        public Runtime(ILogger logger, ISessions sessions, GarmeVan.Modules.Contracts.Environment.IEnvironment environment, Container container)
        {
            mLogger = logger;
            mSessions = sessions;
            mEnvironment = environment;
            mContainer = container;

            mMessageClientProvider = container.Resolve<MessageClient>(IoC.RuntimeMessageClient);
            mServiceMessageClient = container.Resolve<MessageClient>(IoC.ServiceMessageClient);

            // Outside GarmeVan emergency mode, losing either service connection switches this
            // runtime into that mode. In emergency mode the clients are not hooked and the watcher
            // is not told the runtime is ready.
            if (EmergencyModeHelper.EmergencyMode != EmergencyMode.GarmeVan)
            {
                mServiceMessageClient.Disconnected += ServiceMessageClientOnDisconnected;
                mMessageClientProvider.Disconnected += MessageClientProviderOnDisconnected;

                StartRuntimeHeartbeatAsync();

                mServiceMessageClient.GetProxy<IGarmeVanWatcher>().OnGarmeVanReady();
            }

            mWatchdog.Start(int.MaxValue, false);

            mShell = mWatchdog.GetProxy<IShell>();

            mSession = sessions.System;
            // Registers this runtime's cleanup on the system session; SingleSessionCleanupHandler
            // runs when the session asks for cleanup and removes the registration once the other
            // sessions have ended.
            mSessionCleanupHandler = mSession.CreateCleanupHandler("Runtime", -5);
            mSessionCleanupHandler.NeedsCleanup += SingleSessionCleanupHandler;
            // Runs when Exit ends the system session. Success is reported only when the settings
            // are present and not marked as failure; the timer is disposed and nulled under the
            // same lock the heartbeat callback takes, so a pending tick sees null and stops
            // reporting.
            mSession.SessionEnd += () =>
            {
                mLogger.Debug($"Runtime Exit Settings ({ExitSettings})", type: LogType.MANAGED);

                WithLock(synced =>
                {
                    var exitSettings = ExitSettings;

                    if (exitSettings != null && !exitSettings.AsFailure)
                    {
                        mMessageClientProvider.GetProxy<IGarmeVanServiceRuntime>().ReportRuntimeHasExitedSuccessfully();
                    }

                    mRuntimeHeartbeat?.Dispose();
                    mRuntimeHeartbeat = null;
                });

                // Raised after the locked section, so BeforeExit handlers do not run while
                // mSyncRoot is held.
                UnmanagedBeforeExitEvent?.Invoke();

                // Application.Shutdown must run on the application's UI thread, so it is
                // marshalled there. Example: Terminate sets AsFailure, so the report above is
                // skipped and the code here is -1; a normal Restart gives 0.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var asFailure = ExitSettings?.AsFailure == true;

                    Application.Current.Shutdown(asFailure ? -1 : 0);
                });
            };
            // Begun only after the cleanup and end handlers are attached, so an early end still
            // reaches them.
            mSession.Begin();

            mUserSession = sessions.Default;
            // The default session is begun after the system session; Reset restarts only this one.
            mUserSession.Begin();

            // Ensure a 10s heartbeat towards the service runtime.
            mRuntimeHeartbeat = new System.Timers.Timer(10000);
            // With AutoReset the Elapsed handler fires every 10000 ms until the timer is disposed,
            // on a thread-pool thread, which is why the handler takes the lock.
            mRuntimeHeartbeat.AutoReset = true;
            mRuntimeHeartbeat.Elapsed += RuntimeHeartbeatOnElapsed;
            mRuntimeHeartbeat.Start();
        }

        /// <summary>
        /// Ends every active session except the system session and raises Exiting. A shared
        /// countdown removes this cleanup registration when the last of those sessions reports its
        /// end. Example: three sessions give 3, 2, 1, 0, and Remove runs on the third end. With no
        /// other active session the loop does nothing and Remove is not called from here.
        /// </summary>
        private void SingleSessionCleanupHandler(ISessionCleanupHandler resources)
        {
            // The array is taken before ending anything, so sessions ending during the loop do not
            // change the set; they are ended in reverse of the order AllSessions yields them.
            var sessionsToBeEnded = mSessions.AllSessions
                .Where(s => s.IsActive && s != mSession)
                .Reverse()
                .ToArray();

            var counter = sessionsToBeEnded.Length;

            foreach (var session in sessionsToBeEnded)
            {
                // Subscribed before End is called, so a session that ends synchronously still
                // decrements. Interlocked is used because sessions may end on different threads.
                session.SessionEnd += () =>
                {
                    if (Interlocked.Decrement(ref counter) == 0)
                    {
                        mSessionCleanupHandler.Remove();
                    }
                };

                session.End();
            }

            UnmanagedExitingEvent?.Invoke();
        }

        /// <summary>
        /// Static, so it is shared by every Runtime instance. It starts as a default object, and
        /// Exit replaces it with a non-null value, so readers rarely see null.
        /// </summary>
        private static ExitSettings _ExitSettings = new ExitSettings();

        public static ExitSettings ExitSettings
        {
            get => _ExitSettings;
            private set => _ExitSettings = value;
        }

        /// <summary>
        /// Writes to the Windows event log rather than mLogger, then requests GarmeVan emergency
        /// mode; the CurrentEmergencyMode setter then ends the process with code -1.
        /// </summary>
        private void MessageClientProviderOnDisconnected(MessageClient sender)
        {
            Log("Runtime disconnected from the GarmeVan Service Client. Keeping runtime alive due to possibly required application logic but switching user interaction.\r\n" +
                "This functionality will be ensured again after the GarmeVan Service has started again.", LogLevel.Error);

            CurrentEmergencyMode = EmergencyMode.GarmeVan;
        }

        /// <summary>
        /// Same reaction as the provider disconnect. If both clients drop, only the first switch is
        /// accepted, because the setter accepts a single change.
        /// </summary>
        private void ServiceMessageClientOnDisconnected(MessageClient sender)
        {
            Log("Runtime disconnected from the GarmeVan Service Runtime Client. Keeping runtime alive due to possibly required application logic but switching user interaction.\r\n" +
                "This functionality will be ensured again after the GarmeVan Service has started again.", LogLevel.Error);


            CurrentEmergencyMode = EmergencyMode.GarmeVan;
        }

        /// <summary>
        /// Runs under the lock shared with the session-end handler: it does nothing once the timer
        /// is nulled or while the provider client is not started; otherwise it sends one running
        /// report.
        /// </summary>
        private void RuntimeHeartbeatOnElapsed(object sender, ElapsedEventArgs e)
        {
            WithLock(_ =>
            {
                if (mRuntimeHeartbeat == null)
                {
                    return;
                }

                if (!mMessageClientProvider.IsStarted)
                {
                    return;
                }

                mMessageClientProvider.GetProxy<IGarmeVanServiceRuntime>().ReportRuntimeIsRunning();
            });
        }

        /// <summary>
        /// Opening with a null window handle ties the clipboard to the current task. If another
        /// process holds it, OpenClipboard fails and nothing is cleared; after a successful open it
        /// is always closed so others can use it.
        /// </summary>
        public void ClearClipboard()
        {
            if (User32.OpenClipboard(HWND.NULL))
            {
                User32.EmptyClipboard();
                User32.CloseClipboard();
            }
        }

        /// <summary>
        /// Reflects the process-wide helper, not _CurrentEmergencyMode, so it does not change when
        /// the setter below accepts a new mode.
        /// </summary>
        public bool IsEmergencyMode => EmergencyModeHelper.IsEmergencyMode;

        private EmergencyMode _CurrentEmergencyMode = EmergencyModeHelper.EmergencyMode;

        /// <summary>
        /// Accepts at most one change per instance: under the lock it rejects a repeat of the
        /// current value and anything after the first accepted change. The shell is told and the
        /// process is ended or restarted only after the lock is released.
        /// </summary>
        public EmergencyMode CurrentEmergencyMode
        {
            get => WithLock(_ => _CurrentEmergencyMode);
            set
            {
                var changed = WithLock(synced =>
                {
                    // Protect objects, if used after shut down.
                    if (mStateChangeCalled == true)
                    {
                        return false;
                    }

                    // The getter re-enters the same lock; Monitor locks are reentrant on one
                    // thread, so this does not deadlock.
                    if (value == CurrentEmergencyMode)
                    {
                        return false;
                    }

                    mStateChangeCalled = true;

                    _CurrentEmergencyMode = value;

                    return true;
                });

                if (!changed)
                {
                    return;
                }

                if (mWatchdog.IsStarted)
                {
                    mShell.ReportRuntimeWillChangeEmergencyMode(value);
                }

                if (value == EmergencyMode.GarmeVan)
                {
                    // Ends the process immediately with code -1 without going through Exit, so
                    // neither ExitSettings nor the report to the service runtime is used on this
                    // path.
                    Environment.Exit(-1);
                    return;
                }

                // Only guard non-emergency mode change.
                Restart($"EmergencyMod changed -> {value}");
            }
        }

        public bool IsBeta => RegistryAccess.IsBeta;

        public bool IsDebug => false;

        /// <summary>
        /// Compares the current Windows account with the credentials held by the service. Returns
        /// false before startup, when credentials are unavailable, or on any mismatch; comparisons
        /// ignore case.
        /// </summary>
        public bool IsGarmeVanUser
        {
            get
            {
                if (!mMessageClientProvider.IsStarted)
                {
                    mLogger.Error("You may not consult this property before startup has finished. Unless you waited for that and still get this we may not trust in your credentials and are a little worried that you hacked your way up here.", type: LogType.MANAGED);

                    return false;
                }

                // Example: "HOST\alice" gives machine "HOST" and user "alice"; a name without a
                // backslash gives the local machine name and the whole name as user.
                var identityParts = WindowsIdentity.GetCurrent().Name.Split('\\');
                var machinename = identityParts.Length > 1 ? identityParts[0] : Environment.MachineName;
                var username    = identityParts.Length > 1 ? identityParts[1] : identityParts[0];
                var credentials = mMessageClientProvider.GetProxy<IGarmeVanServiceSystem>().GarmeVanUserCredentials;

                if (credentials != null)
                {
                    // A null credential domain means the local machine; a null user name becomes
                    // empty, which never equals a non-empty account name.
                    if ((credentials.Domain ?? Environment.MachineName).Equals(machinename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((credentials.UserName ?? string.Empty).Equals(username, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    mLogger.Error("The GarmeVan Service Runtime Process is not running and hence cannot retrieve GarmeVan User credentials.", type: LogType.MANAGED);

                    return false;
                }

                return false;
            }
        }

        public UserInfo CurrentUser => UserInfo.CurrentUser;

        public Task<object> ExecuteRemoteScriptFunctionAsync(string scriptUrl, string functionName, params object[] args)
        {
            throw new NotImplementedException("Remote script execution is not available.");
        }

        public Task<object> ExecuteRemoteScriptAsync(string scriptUrl, params object[] args)
        {
            throw new NotImplementedException("Remote script execution is not available.");
        }

        /// <summary>
        /// Restarts only the default user session; the system session and this runtime keep
        /// running.
        /// </summary>
        public void Reset()
        {
            mUserSession.Restart();
        }

        /// <summary>
        /// Set once by Exit and never cleared here, so it makes each later Exit, Restart,
        /// LogoffUser or Terminate call a no-op.
        /// </summary>
        private bool _IsExiting;

        public bool IsExiting
        {
            get => _IsExiting;
            private set => _IsExiting = value;
        }

        /// <summary>
        /// Ignored once exiting. A null argument becomes abandon-session with auto-start removal
        /// targeting both runtime and service, and Unknown type or target are replaced by those
        /// same defaults.
        /// </summary>
        public void Exit(ExitSettings settings)
        {
            if (IsExiting)
            {
                return;
            }

            ExitSettings = settings ?? new ExitSettings { RemoveAutoStart = true, Type = ExitType.AbandonSession, Target = ExitTarget.GarmeVanAndGarmeVanServiceRuntime };

            if (ExitSettings.Type == ExitType.Unknown)
            {
                ExitSettings.Type = ExitType.AbandonSession;
            }

            if (ExitSettings.Target == ExitTarget.Unknown)
            {
                ExitSettings.Target = ExitTarget.GarmeVanAndGarmeVanServiceRuntime;
            }

            // Recorded only on the first exit that reaches this point, and in UTC.
            if (startUpTime == null)
            {
                startUpTime = DateTime.UtcNow;
            }

            if (IsEmergencyMode && !IsExiting)
            {
                mLogger.Info("You are about to leave Emergency Mode. Please make sure to review your configuration and remove the file 'srun.cmd' from '[GarmeVanApplicationData]'", type: LogType.WARNING);
            }

            mLogger.Info($"Runtime is exiting with settings: {settings}", type: LogType.MANAGED);

            IsExiting = true;

            if (mWatchdog.IsStarted)
            {
                // The shell gets the normalized settings, not the caller's argument.
                mShell.ReportRuntimeWillExit(ExitSettings);
            }

            // Ending the system session triggers SingleSessionCleanupHandler and the end handler
            // attached in the constructor, which finish the shutdown.
            mSession.End();
        }

        /// <summary>
        /// Restarts only this runtime by restarting the session; it goes through Exit, so it is
        /// ignored once an exit has begun.
        /// </summary>
        public void Restart(string reason)
        {
            Exit(new ExitSettings
                     {
                         Reason = reason,
                         Type = ExitType.RestartSession,
                         Target = ExitTarget.Runtime
                     });
        }

        /// <summary>
        /// Abandons the session for the user target; the flag decides whether auto-start settings
        /// are removed.
        /// </summary>
        public void LogoffUser(bool resetAutoStartSettings, string reason)
        {
            mLogger.Info(resetAutoStartSettings ? "Runtime is preparing to abondon current session with an in-place var changed to 'srun2'" : "Runtime is preparing to abandon current session.", type: LogType.MANAGED);

            Exit(new ExitSettings
                     {
                         Reason = reason,
                         RemoveAutoStart = resetAutoStartSettings,
                         Type = ExitType.AbandonSession,
                         Target = ExitTarget.User
                     });
            
        }

        /// <summary>
        /// Unhooks the disconnect handlers first, so disconnects after disposal no longer switch
        /// emergency mode. The ?. calls and nulling make repeated disposal of the token source and
        /// timer harmless.
        /// </summary>
        public void Dispose()
        {
            mServiceMessageClient.Disconnected -= ServiceMessageClientOnDisconnected;
            mMessageClientProvider.Disconnected -= MessageClientProviderOnDisconnected;

            mRuntimeHeartbeatCancellationTokenSource?.Cancel();
            mRuntimeHeartbeatCancellationTokenSource?.Dispose();
            mRuntimeHeartbeatCancellationTokenSource = null;

            mRuntimeHeartbeat?.Dispose();
            mRuntimeHeartbeat = null;

            mWatchdog.Dispose();

            mLogger.Info("Disposing GarmeVan Runtime...", "GarmeVan.Runtime", LogType.RUNTIME);
        }

        /// <summary>
        /// Besides raising Started, setting IsStarted changes HandleForcedCacheClear from clearing
        /// immediately to restarting.
        /// </summary>
        public void ReportFinishedStartup()
        {
            IsStarted = true;
            UnmanagedStartedEvent?.Invoke();
        }

        private bool _IsStarted;

        public bool IsStarted
        {
            get => _IsStarted;
            private set => _IsStarted = value;
        }

        /// <summary>
        /// Resolved from the container on each access, under the IoC.Configuration key.
        /// </summary>
        public JObject Config => mContainer.Resolve<JObject>(IoC.Configuration);

        public ConfigurationDescription ConfigInfo => mContainer.Resolve<ConfigurationDescription>();

        private float _StartupProgress = 0.0f;

        /// <summary>
        /// Clamped to the range 0 to 1 and only allowed to grow. Example: at 0.4, setting 1.3
        /// stores 1 and raises the event with 1; setting 0.3 afterwards is ignored and raises
        /// nothing.
        /// </summary>
        public float StartupProgress
        {
            get => WithLock(_ => _StartupProgress);
            set
            {
                var changed = WithLock(synced =>
                {
                    var newValue = Math.Max(0, Math.Min(1, value));

                    if (newValue <= _StartupProgress)
                    {
                        return false;
                    }

                    _StartupProgress = newValue;

                    return true;
                });

                if (!changed)
                {
                    return;
                }

                // Raised after the lock is released, reading the field again.
                UnmanagedStartupProgressChangedEvent?.Invoke(_StartupProgress);
            }
        }

        /// <summary>
        /// Holds the lock across the read and the write so concurrent increments are not lost. The
        /// setter re-enters the same lock, so on this path the changed event is raised while
        /// mSyncRoot is still held. Example: 0.5 plus 0.25 gives 0.75; a negative value is ignored.
        /// </summary>
        public void IncreaseStartupProgress(float value)
        {
            WithLock(synced =>
            {
                StartupProgress += value;
            });
        }

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise every subscriber receives the verb
        /// and argument.
        /// </summary>
        public void FireAssociationRequest(AssociationVerb verb, string argument)
        {
            if (UnmanagedAssociationRequestEvent is null)
            {
                return;
            }

            UnmanagedAssociationRequestEvent(verb, argument);
        }

        /// <summary>
        /// The dump is made by the service side; the returned task is the proxy call's task.
        /// </summary>
        public Task CreateProcessDump()
        {
            return mMessageClientProvider.GetProxy<IGarmeVanServiceMiniDump>().CreateFullGarmeVanProcessDump();
        }

        /// <summary>
        /// Throws a plain Exception on every call; a null message is replaced by a fixed text.
        /// </summary>
        public void Throw(string message = null)
        {
            message = message ?? "Throw called with no message attached. Check crash dump related to exception to get further information.";

            throw new Exception(message);
        }

        /// <summary>
        /// Sets the process exit code to -4 before exiting. Because AsFailure is set, the success
        /// report is skipped and Shutdown gets -1. If an exit is already under way, only the exit
        /// code changes.
        /// </summary>
        public void Terminate()
        {
            const int standardExitCode = -4;

            System.Environment.ExitCode = standardExitCode;

            // Signal the unexpected exit.
            var settings = new ExitSettings
            {
                Type = ExitType.RestartSession,
                Target = ExitTarget.Runtime,
                AsFailure = true,
                RemoveAutoStart = false,
                Reason = "Runtime process terminated via scripting interface."
            };

            Exit(settings);
        }

        /// <summary>
        /// Handles only folders that contain GarmeVan.exe.dmp. When the Content subfolder has
        /// files, the whole folder is zipped into the app-data path as the folder name plus a UTC
        /// timestamp. Any failure, such as a missing Content folder, is logged and deletion is
        /// skipped.
        /// </summary>
        public void StoreCrashDumpDirectory(string crashDumpFolderPath)
        {
            try
            {
                var dumpFolderName = Path.GetFileName(crashDumpFolderPath);
                var garmeVanApplicationDataPath = mEnvironment.GetWellKnownVariable(WellKnownEnvironmentVariables.GarmeVanAppData).ToString();

                // Only handle existent GarmeVan.exe.dmp subdirectories.
                var dmpFilePath = Path.Combine(crashDumpFolderPath, "GarmeVan.exe.dmp");

                if (!File.Exists(dmpFilePath))
                {
                    return;
                }

                var dmpContentPath = Path.Combine(crashDumpFolderPath, "Content");
                // Directory.EnumerateFiles throws DirectoryNotFoundException when Content is
                // absent, which goes to the catch below before any deletion is requested.
                var dmpFiles = Directory.EnumerateFiles(dmpContentPath);

                if (dmpFiles.Any())
                {
                    var utcNow = DateTime.UtcNow;
                    // The timestamp format uses no path-invalid characters, such as colons, so it
                    // can go in a file name.
                    var utcInvariant = utcNow.ToString("yyyy-MM-dd_HH-mm-ss");
                    var dmpArchiveFilePath = Path.Combine(garmeVanApplicationDataPath, dumpFolderName + "-" + utcInvariant + ".zip");

                    ZipFile.CreateFromDirectory(crashDumpFolderPath, dmpArchiveFilePath);
                }

                // Deletes recursively through the service's file system. The returned task is not
                // awaited, so this method returns before deletion finishes.
                mMessageClientProvider.GetProxy<IFileSystem>().DeleteAsync(crashDumpFolderPath, true);
            }
            catch (Exception e)
            {
                mLogger.Error($"[GarmeVanRuntime::StoreCrashDumpDirectory] - Unexpected problem while handling mailsageDoClientDump subdirectory with exception '{e}'.", type: LogType.MANAGED);
            }
        }

        /// <summary>
        /// Without a started watchdog, the runtime treats every start as the first.
        /// </summary>
        public bool IsFirstRuntimeStart => mWatchdog.IsStarted ? mShell.IsFirstRuntimeStart : true;

        #region Implementation

        private readonly ILogger mLogger;
        private readonly ISession mUserSession;
        private readonly IShell mShell;
        /// <summary>
        /// The one lock behind WithLock, guarding emergency mode, startup progress, the heartbeat
        /// timer and the exit report.
        /// </summary>
        private object mSyncRoot = new object();

        private readonly ISession mSession;
        private readonly ISessions mSessions;
        private readonly GarmeVan.Modules.Contracts.Environment.IEnvironment mEnvironment;
        private readonly Container mContainer;
        private readonly MessageClient mMessageClientProvider;
        private readonly MessageClient mServiceMessageClient;

        /// <summary>
        /// Writes to the "GarmeVan" Windows event log. Warn maps to Warning, Error and Fatal map to
        /// Error, and every other level maps to Information.
        /// </summary>
        private void Log(string message, LogLevel level)
        {
            using (var log = new EventLog("GarmeVan"))
            {
                log.Source = "GarmeVan.Runtime";

                EventLogEntryType type;

                switch (level)
                {
                    case LogLevel.Warn:
                        type = EventLogEntryType.Warning;
                        break;
                    case LogLevel.Error:
                    case LogLevel.Fatal:
                        type = EventLogEntryType.Error;
                        break;
                    default:
                        type = EventLogEntryType.Information;
                        break;
                }

                log.WriteEntry(message, type);
            }
        }

        /// <summary>
        /// If a forced clear is pending, a started runtime restarts, and a runtime still starting
        /// clears the cache now. Otherwise, before startup, it subscribes so a later toggle reaches
        /// this method again. Any failure is logged instead of thrown.
        /// </summary>
        internal void HandleForcedCacheClear()
        {
            IGarmeVanServiceRuntime serviceRuntime;

            try
            {
                serviceRuntime = mContainer.Resolve<IGarmeVanServiceRuntime>();

                if(serviceRuntime.NeedForcedCacheClear)
                {
                    if (IsStarted)
                    {
                        Restart("Needs cache clear ... restart triggered.");
                    }
                    else
                    {
                        CheckForCacheClearance(serviceRuntime);
                    }
                }
                else
                {
                    // attach to changed event so the cache gets cleared when toggled while GarmeVan runs 
                    // Register us for event to catch the change while GarmeVan already runs
                    if (!IsStarted)
                    {
                        // Unsubscribing first keeps repeated calls before startup from adding the
                        // handler twice.
                        serviceRuntime.NeedForcedCacheClearStateChanged -=
                            ServiceMessageClientRuntimeNeedForcedCacheClearStateChanged;
                        serviceRuntime.NeedForcedCacheClearStateChanged +=
                            ServiceMessageClientRuntimeNeedForcedCacheClearStateChanged;
                    }
                }
            }
            catch(Exception e)
            {
                mLogger.ShouldNotHappen("mServiceMessageClientRuntime.mContainer.Resolve<IGarmeVanServiceRuntime>() failed to resolve" + e, type:LogType.MANAGED);
            }
        }

        /// <summary>
        /// Makes up to 10 passes one second apart, deleting top-level files and then subfolders
        /// recursively. A locked or denied item fails the pass, and warnings are logged only on the
        /// 10th. Example: a file locked during two passes is removed on the third, about two
        /// seconds in. The finally block always resets the flag and raises the finished event, even
        /// after ten failures or an exception.
        /// </summary>
        private void CheckForCacheClearance(IGarmeVanServiceRuntime serviceRuntime)
        {
            var wellknownCacheEnv = mEnvironment.GetWellKnownVariable(WellKnownEnvironmentVariables.GarmeVanCacheEmulated);
            var cacheFolderPath = wellknownCacheEnv.ToString();

            UnmanagedCacheClearStartedEventHandler?.Invoke();

            try
            {
                for (var retryCounter = 0; retryCounter < 10; retryCounter++)
                {
                    if (retryCounter > 0)
                    {
                        Thread.Sleep(1000);
                    }

                    // True only when retryCounter is 9, the last of the 10 passes.
                    var verboseLogging = retryCounter + 1 == 10;
                    var hasSucceeded = true;
                    // Rebuilt on each pass. If the folder does not exist, GetFiles throws, the
                    // finally block still runs, and HandleForcedCacheClear's catch logs the error.
                    var diCache = new DirectoryInfo(cacheFolderPath);

                    foreach (var file in diCache.GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                        {
                            if (verboseLogging)
                            {
                                mLogger.Warn("CacheClearFailed due to " + file.FullName + " " + e.Message + " Cancel deletion operation and try again one more time before reporting an error.", type: LogType.MANAGED);
                            }

                            hasSucceeded = false;
                        }
                    }

                    foreach(var folder in diCache.GetDirectories())
                    {
                        try
                        {
                            folder.Delete(true);
                        }
                        catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                        {
                            if (verboseLogging)
                            {
                                mLogger.Warn("CacheClearFailed due to " + folder.FullName + " " + e.Message + " Cancel deletion operation and try again one more time before reporting an error.", type: LogType.MANAGED);
                            }

                            hasSucceeded = false;
                        }
                    }

                    if (hasSucceeded)
                    {
                        return;
                    }
                    else if (verboseLogging)
                    {
                        mLogger.Warn("CacheClear did NOT succeed ... No restart triggered - Still the last cachefolder is there and will be used.", type: LogType.MANAGED);
                    }
                }
            }
            finally
            {
                serviceRuntime.NeedForcedCacheClear = false;
                UnmanagedCacheClearFinishedEventHandler?.Invoke();
            }
        }

        /// <summary>
        /// Runs the callback under the shared Monitor lock; the lock object is passed in, but
        /// callers ignore it. Nested calls on the same thread re-enter instead of blocking.
        /// </summary>
        private void WithLock(Action<object> action)
        {
            lock (mSyncRoot)
            {
                action(mSyncRoot);
            }
        }

        private T WithLock<T>(Func<object, T> action)
        {
            lock (mSyncRoot)
            {
                return action(mSyncRoot);
            }
        }

        /// <summary>
        /// Set by the first accepted emergency-mode change and never cleared, so it blocks every
        /// later change.
        /// </summary>
        private bool mStateChangeCalled;

        private readonly ISessionCleanupHandler mSessionCleanupHandler;

        private System.Timers.Timer mRuntimeHeartbeat;
        /// <summary>
        /// Set by Exit to the UTC time of the first exit.
        /// </summary>
        private DateTime? startUpTime;

        /// <summary>
        /// Created with the runtime; Dispose cancels and disposes it.
        /// </summary>
        private CancellationTokenSource mRuntimeHeartbeatCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Ignores changes before startup. After startup it re-checks the service flag through
        /// HandleForcedCacheClear, which restarts the runtime when a clear is needed; the passed
        /// value itself is not used.
        /// </summary>
        private void ServiceMessageClientRuntimeNeedForcedCacheClearStateChanged(bool newValue)
        {
            if (IsStarted)
            {
                HandleForcedCacheClear();
            }
        }
        #endregion
    }
}
