/*
 * Runs the main executable under a Watchdog and decides what happens when it exits. The
 * constructor checks that the backing services and both named-pipe message clients are reachable,
 * and records an emergency mode if they are not. Initialize reads configuration, turns off the
 * accessibility hotkeys after saving their startup values, enables keyboard blocking through the
 * driver proxy, and starts the Watchdog with a configuration chosen from the emergency mode and
 * loaded settings. Watchdog events come back into handlers that log, write process dumps, and
 * choose between restarting, logging off, powering off or shutting the shell down. The handlers
 * share ExitSettings, mEmergency and a one-shot restart timer guarded by mTimerLockObject.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Shell;
using GarmeVan.Watchdog;
using WindowsContracts = GarmeVan.Common.Contracts;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using Timer = System.Timers.Timer;
using NativeWin32;

internal sealed class WatchdogSupervisor : IDisposable
{
	private readonly Container mContainer = new Container();
	/// <summary>
	/// Master message client, started through StartMasterClient and passed to SafeConfigLoader.
	/// </summary>
	private readonly MessageClient mClient = NetPipeClient.MessageClient(StringResolver.GetString(-1377063540), StringResolver.GetString(-1377065173));
	/// <summary>
	/// All service proxies (logger, keyboard driver, mini dump, runtime, system) are taken from
	/// this client, so each proxy call depends on StartLoggerClient having succeeded first.
	/// </summary>
	private readonly MessageClient mLogClient = NetPipeClient.MessageClient(StringResolver.GetString(-1377063911), StringResolver.GetString(-1377065173));
	private readonly Security mSecurity;

	private readonly IGarmeVanServiceLogger mLog;
	private readonly IGarmeVanServiceKeyboardDriver mKeyboardDriver;
	private readonly IGarmeVanServiceMiniDump mMiniDump;
	private readonly IGarmeVanServiceRuntime mRuntime;
	private readonly SafeConfigLoader mConfigLoader;

	private readonly object mTimerLockObject = new object();

	private readonly Watchdog mWatchdogManager = new Watchdog();
	private readonly IGarmeVanServiceSystem mSystem;

	/// <summary>
	/// Set by the constructor and by SetEmergencyMode, and re-evaluated by
	/// CreateConfigForNormalStart, which turns it into the /emergency= launch argument.
	/// </summary>
	private WindowsContracts.EmergencyMode mEmergency;
	private Timer mTimer;

	/// <summary>
	/// Accessibility settings captured by Initialize_AccessibilityOptions; a cbSize of 0 means the
	/// value was never captured, and InputAssistOff then skips restoring it.
	/// </summary>
	private STICKYKEYS mStartupStickyKeys;
	private FILTERKEYS mStartupFilterKeys;
	private TOGGLEKEYS mStartupToggleKeys;
	private MOUSEKEYS mStartupMouseKeys;
	private HIGHCONTRAST mStartupHighContrast;

	/// <summary>
	/// Stops at the first failed check and leaves mEmergency at SupererMnemon5. Both client checks
	/// use the waiting start, which allows up to 30000 ms each.
	/// </summary>
	public WatchdogSupervisor (Security security)
	{
		mSecurity = security;

		mLog = mLogClient.GetProxy<IGarmeVanServiceLogger>();
		mKeyboardDriver = mLogClient.GetProxy<IGarmeVanServiceKeyboardDriver>();
		mMiniDump = mLogClient.GetProxy<IGarmeVanServiceMiniDump>();
		mRuntime = mLogClient.GetProxy<IGarmeVanServiceRuntime>();
		mSystem = mLogClient.GetProxy<IGarmeVanServiceSystem>();

		mConfigLoader = new SafeConfigLoader(mLogClient, mClient);

		using (var garmeVanServiceController = new GarmeVanServiceController())
		{
			var notRunningGarmeVanServices = garmeVanServiceController.GetNotRunningGarmeVanServices();
			if (notRunningGarmeVanServices.Any())
			{
				foreach (var runningGarmeVanService in notRunningGarmeVanServices)
				{
					// One event-log entry is written per service that is not running, before
					// emergency mode is recorded.
					SystemEventlog(LogLevel.Error, $"Exception bei GarmeVan-Dienste '{runningGarmeVanService}{StringResolver.GetString(-1377064989)}", "Shell", LogType.Apps);
				}

				mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;

				return;
			}

			if (!StartLoggerClient(true))
			{
				SystemEventlog(LogLevel.Error, "Logging TCP-Service nicht erreichbar", "Shell", LogType.Apps);

				mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;

				return;
			}

			if (!StartMasterClient(true))
			{
				SystemEventlog(LogLevel.Error, "Masterklient TCP-Service nicht erreichbar", "Shell", LogType.Apps);

				mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;

				return;
			}

			// Reached only when every service is running and both clients started.
			mEmergency = WindowsContracts.EmergencyMode.NotRecognized;
		}
	}

	/// <summary>
	/// ApplyExitSettings accepts new settings only while Target is None. OnAllProcessesExited
	/// replaces the instance before a restart.
	/// </summary>
	public WindowsContracts.ExitSettings ExitSettings { get; private set; } = new WindowsContracts.ExitSettings();
	/// <summary>
	/// Cleared the first time all watched processes exit.
	/// </summary>
	public bool IsInitialRuntimeStart { get; private set; } = true;

	#region InitializeStuff

	public void Dispose ()
	{
		mWatchdogManager.Dispose();
		mContainer.Dispose();
		mLogClient.Dispose();
		mClient.Dispose();
	}

	/// <summary>
	/// Order matters: CreateConfigForNormalStart, called from Initialize_Watchdog, reads the config
	/// loaded here, and the accessibility values must be captured before ShutdownShell can restore
	/// them.
	/// </summary>
	public void Initialize ()
	{
		Initialize_ReadConfig();
		Initialize_AccessibilityOptions();
		Initialize_Keyboard();
		Initialize_Watchdog();
	}

	/// <summary>
	/// Uses the non-waiting client start. If either client cannot be started, the load is skipped
	/// and the watchdog config is built from whatever state the loader already has.
	/// </summary>
	private void Initialize_ReadConfig ()
	{
		if (!StartLoggerClient(false))
		{
			return;
		}

		if (!StartMasterClient(false))
		{
			return;
		}

		mConfigLoader.Load();

		// Failures while reporting load problems are swallowed so initialization continues.
		try
		{
			if (!mConfigLoader.CouldLoadConfig)
			{
				mConfigLoader.ReportLoadProblems(mLog, "Shell");
			}
		}
		catch (Exception)
		{
		}
	}

	private void Initialize_Watchdog ()
	{
		var created = LogSafe(LogLevel.Debug, "Watchdog.Watchdog", "Shell");

		// Handlers are attached before Start so events raised during start reach them.
		mWatchdogManager.PingTimeout += Initialize_Watchdog_OnPingTimeout;
		mWatchdogManager.AllProcessesExited += (OnAllProcessesExited);
		// Standard output and error of the main process are forwarded to the log only in beta
		// builds, even though CreateWatchdogConfiguration always asks for them to be reported.
		if (RegistryAccess.IsBeta)
		{
			mWatchdogManager.MainProcessStandardError += s =>
			{
				var ok = LogSafe(LogLevel.Warning, $"{StringResolver.GetString(-1377065377)}{s}", "Shell");
			};
			mWatchdogManager.MainProcessStandardOut += s =>
			{
				var ok = LogSafe(LogLevel.Info, $"{StringResolver.GetString(-1377065377)}{s}", "Shell");
			};
		}

		mWatchdogManager.LogGenerated += GenerateLog;
		// Passes null as the second argument to Start.
		mWatchdogManager.Start(CreateConfigForNormalStart(), null);
	}

	private void GenerateLog (LogEntry entry)
	{
		var ok = LogSafe(entry.Level, $"{StringResolver.GetString(-1377065440)}{entry.Facility} - {entry.Text}", "Shell");
	}

	/// <summary>
	/// Never throws. It returns false when the logger client cannot be started or the log call
	/// fails, so callers can fall back to another sink.
	/// </summary>
	private bool LogSafe (LogLevel level, string text, string facility, LogType type = LogType.Apps)
	{
		if (!StartLoggerClient(false)) return false;

		try
		{
			mLog.Log(level, text, facility, type);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Tries the service logger first and writes to the Windows Application event log only if that
	/// fails; a failure there is ignored too.
	/// </summary>
	private void SystemEventlog (LogLevel level, string msg, string facility, LogType type)
	{
		var ok = LogSafe(level, msg, facility, type);
		if (ok) return;
		try
		{
			Log(level, msg);
		}
		catch (Exception)
		{
		}
	}

	private void Log (LogLevel level, string msg)
	{
		// Warning maps to Warning, Error and Fatal map to Error, and every other level is written
		// as Information.
		var type = EventLogEntryType.Information;

		using (var log = new EventLog("Application"))
		{
			log.Source = "GarmeVan7";

			switch (level)
			{
				case LogLevel.Warning:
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

			log.WriteEntry(msg, type);
		}
	}

	#endregion

	#region WatchdogStuff

	/// <summary>
	/// A ping timeout during start writes a dump and cancels any pending restart timer, so the
	/// timer cannot also terminate the watchdog.
	/// </summary>
	private void Initialize_Watchdog_OnPingTimeout ()
	{
		SaveCreateProcessDump("PingTimeout while starting shell");
		DisposeRestartTimer();
	}

	/// <summary>
	/// Decides the fate of the exited process by setting fields on args. Example: a Target with the
	/// Windows flag, Type Reboot and AsFailure false gives RestartWhenPossible true,
	/// ExitCountsAsFailure false, and a fresh config from CreateConfigForWindowsExitPath.
	/// </summary>
	private void OnAllProcessesExited (WatchdogProcessExitedEventArgs args)
	{
		IsInitialRuntimeStart = false;
		DisposeRestartTimer();

		try
		{
			if (ExitSettings.Type == WindowsContracts.ExitType.Exit)
			{
				if (args.MainProcessExitCode != null)
				{
					LogSafe(LogLevel.Error, String.Format("Shut down shell because main process died (ExitCode: {0})", args.MainProcessExitCode.Value), "Shell");
				}
				else
				{
					LogSafe(LogLevel.Error, "Shut down shell because main process died (ExitCode: unknown)", "Shell");
				}
			}
			else
			{
				// Non-Exit types start as not counting as failures. Only the Windows branch below
				// can set this back to true, and only when AsFailure is set.
				args.ExitCountsAsFailure = false;

				if (ExitSettings.AsFailure)
				{
					if (args.MainProcessExitCode != null)
					{
						LogSafe(LogLevel.Error, String.Format("Restart shell counted as failure {0} because main process died (ExitCode: {1})", ExitSettings, args.MainProcessExitCode.Value), "Shell");
					}
					else
					{
						LogSafe(LogLevel.Error, String.Format("Restart shell counted as failure {0} because main process died (ExitCode: unknown)", ExitSettings), "Shell");
					}
				}
				else
				{
					LogSafe(LogLevel.Info, String.Format("Restart shell {0} because main process died", ExitSettings), "Shell");
				}
			}


			// ExitShellOnly is tested first, so when both target flags are set the shell shutdown
			// path wins and no restart happens.
			if ((ExitSettings.Target & WindowsContracts.ExitTarget.ExitShellOnly) == WindowsContracts.ExitTarget.ExitShellOnly)
			{
				args.RestartWhenPossible = false;
				// Runs ShutdownShell on the WPF dispatcher because it calls Application.Current.
				// Since ShutdownShell is async void, Invoke returns once it reaches its first
				// await.
				System.Windows.Application.Current.Dispatcher.Invoke(ShutdownShell);
			}
			else if ((ExitSettings.Target & WindowsContracts.ExitTarget.Windows) == WindowsContracts.ExitTarget.Windows)
			{
				if (ExitSettings.AsFailure)
				{
					args.ExitCountsAsFailure = true;
				}

				if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
				{
					args.RestartWhenPossible = true;
					if (!ExitSettings.AsFailure)
					{
						args.ConfigToUseAfterRestart = CreateConfigForWindowsExitPath();
					}
				}
				else
				{
					args.RestartWhenPossible = false;
				}

				// Shell reversion and silent mode apply only to a final, non-failure exit: no
				// restart and not counted as a failure.
				if (!args.RestartWhenPossible && !args.ExitCountsAsFailure)
				{
					if (StartLoggerClient(false))
					{
						if (ExitSettings.RemoveAutoStart)
						{
							RevertToSystemDefaultShell();
						}

						if (mRuntime.RunMode == GarmeVanRunMode.Presentation
						    || ExitSettings.RemoveAutoStart)
						{
							mRuntime.RunMode = GarmeVanRunMode.Silent;
						}
					}
				}

				// A fresh ExitSettings lets the restarted process make its own exit request
				// through ApplyExitSettings.
				if (args.RestartWhenPossible)
				{
					ExitSettings = new WindowsContracts.ExitSettings();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private void OnRestartTimerElapsed (object sender, ElapsedEventArgs e)
	{
		// The null check under the lock covers the case where OnAllProcessesExited or a ping
		// timeout already disposed the timer, so a late Elapsed does not terminate the watchdog.
		lock (mTimerLockObject)
		{
			if (mTimer == null)
			{
				return;
			}

			DisposeRestartTimer();
		}

		// Logging, the dump and Terminate run outside the lock so a slow dump does not block timer
		// disposal elsewhere.
		LogSafe(LogLevel.Warning, "Post 60 seconds in restart if needed logic", "Shell");
		SaveCreateProcessDump("About to shut down watchdog");
		mWatchdogManager.Terminate();
	}

	/// <summary>
	/// Copies the given config through a JSON round-trip so the caller's object is not changed. It
	/// then fixes the process to the executable beside the entry assembly. The restart behavior is
	/// replaced, so any RestartDelayInSeconds copied from the input becomes 5 in the result.
	/// </summary>
	private WatchdogConfig CreateWatchdogConfiguration (WatchdogConfig alternativeConfigWhenAllowedRestartsAreExceeded = null)
	{
		if (alternativeConfigWhenAllowedRestartsAreExceeded == null)
			alternativeConfigWhenAllowedRestartsAreExceeded = new WatchdogConfig();
		var watchdogConfig = JObject.FromObject(alternativeConfigWhenAllowedRestartsAreExceeded).ToObject<WatchdogConfig>();
		watchdogConfig.Process.WorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
		watchdogConfig.Process.FilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"GarmeVan.exe");
		watchdogConfig.Process.StartAsChildProcess = true;
		watchdogConfig.Process.ReportStandardOut = true;
		watchdogConfig.Process.ReportStandardError = true;
		watchdogConfig.ExitBehavior.RestartBehavior = new RestartBehaviorConfig
		                                              {
			                                              RestartDelayInSeconds = 5,
			                                              AllowRestarts = true
		                                              };

		return watchdogConfig;
	}

	/// <summary>
	/// Builds the ping and child-process settings, applies customer watchdog timings if a config
	/// was loaded, re-evaluates mEmergency, and returns either the emergency config or a
	/// restart-limited normal config that falls back to it.
	/// </summary>
	private WatchdogConfig CreateConfigForNormalStart ()
	{
		var normalConfig = new WatchdogConfig
		                   {
			                   PingBehavior =
			                   {
				                   PingType = PingType.PipeNamedByIdAndKey,
				                   Name = "GarmeVan::610FCA2B-DD53-4E39-9D71-E75BC2ABA69A[Shell]"
			                   },
			                   ChildProcesses =
			                   {
				                   ProcessesKeepWatchdogAlive = false,
				                   TerminateOnStop = true
			                   }
		                   };

		// customer config settings
		if (this.mConfigLoader.Config != null)
		{
			GarmeVanWatchdogConfig mWatchdogConfig = this.mConfigLoader.Config.System.Watchdog;
			normalConfig.PingBehavior.PingTimeOutInSeconds = (long)mWatchdogConfig.PingTimeOutInSeconds;
			normalConfig.PingBehavior.GracePeriodInSeconds = (long)mWatchdogConfig.PingGracePeriodInSeconds;
			normalConfig.ExitBehavior.RestartBehavior.RestartDelayInSeconds = (long)mWatchdogConfig.RestartDelayInSeconds;
		};

		try
		{
			// Re-checks the services on every call: services down forces SupererMnemon5, and
			// services back up after SupererMnemon5 clears it to NotRecognized.
			using (var garmeVanServiceController = new GarmeVanServiceController())
			{
				if (!garmeVanServiceController.GarmeVanServicesRunning)
				{
					mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;
				}
				else if (mEmergency == WindowsContracts.EmergencyMode.SupererMnemon5)
				{
					mEmergency = WindowsContracts.EmergencyMode.NotRecognized;

					LogSafe(LogLevel.Info, "That's it - IT worked", "GarmeVan7", LogType.AppsCritical);
				}

			}
		}
		catch (Exception exception)
		{
			SystemEventlog(LogLevel.Error, "Exception, caught while checking for Watchdog-/ServicePipes: " + exception.Message + " " + exception.StackTrace, "Shell", LogType.Apps);
			mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;
		}

		// Example: starting from NotRecognized with CouldLoadConfig false and Config null gives
		// SupererMnemon5, while Config non-null gives ConfigSafeModeD. An incoming ConfigSafeModeD
		// or KeyboardBlocking is reset to NotRecognized.
		switch (mEmergency)
		{
			case WindowsContracts.EmergencyMode.NotRecognized:
				if (this.mConfigLoader.CouldLoadConfig == false &&
				    this.mConfigLoader.Config == null)
				{
					SystemEventlog(LogLevel.Error, "Config Load failed, start with safe config", "Shell", LogType.Apps);
					mEmergency = WindowsContracts.EmergencyMode.SupererMnemon5;
				}
				else if (this.mConfigLoader.CouldLoadConfig == false && this.mConfigLoader.Config != null)
				{
					mEmergency = WindowsContracts.EmergencyMode.ConfigSafeModeD;
				}
				break;
			case WindowsContracts.EmergencyMode.ConfigSafeModeD:
			case WindowsContracts.EmergencyMode.KeyboardBlocking:
				mEmergency = WindowsContracts.EmergencyMode.NotRecognized;

				LogSafe(LogLevel.Info, "Pipe Client Sucessfully Connected - Start in Normal Mode", "GarmeVan7", LogType.AppsCritical);
				break;
		}

		var emergencyConfig = CreateWatchdogConfiguration(normalConfig);
		// NotRecognized is mapped to KeyboardBlocking, so emergencyConfig carries an /emergency=
		// argument in every case.
		var arguments = mEmergency == WindowsContracts.EmergencyMode.NotRecognized ? EmergencyMode.KeyboardBlocking : mEmergency;
		emergencyConfig.Process.Arguments = String.Format("/emergency={0}", arguments);

		// In any emergency mode the process runs directly under the emergency config, which allows
		// restarts after 5 seconds with no restart limit set here.
		if (mEmergency != WindowsContracts.EmergencyMode.NotRecognized)
		{
			return emergencyConfig;
		}

		// Normal start: every exit counts as a failure. After 10 restarts within the 300-second
		// reset window are exceeded, the watchdog switches to emergencyConfig. Because mEmergency
		// is NotRecognized here, that config launches with /emergency=KeyboardBlocking.
		var exitConfig = CreateWatchdogConfiguration(normalConfig);
		exitConfig.ExitBehavior.RestartBehavior = new RestartBehaviorConfig
		                                          {
			                                          AllowRestarts = true,
			                                          ResetRestartCountAfterSeconds = 300,
			                                          CountOfAllowedRestarts = 10,
			                                          AlternativeConfigWhenAllowedRestartsAreExceeded = emergencyConfig,
			                                          HandleEveryExitAsFailure = true
		                                          };

		return exitConfig;
	}

	#endregion

	#region KeyboardStuff

	/// <summary>
	/// Driver settings are reloaded and specialized blocking is enabled only when the driver
	/// reports itself active. Any exception is logged as Fatal and not rethrown.
	/// </summary>
	private void Initialize_Keyboard ()
	{
		if (!StartLoggerClient(false))
		{
			return;
		}

		try
		{
			if (mKeyboardDriver.IsGarmeVanDriverActive)
			{
				mKeyboardDriver.ReloadDriverSettingsFromRegistry();
				mKeyboardDriver.EnableSpecializedBlocking();
			}
			else
			{
				LogSafe(LogLevel.Warning, "Keyboard Filter not active - not loading its settings", "Shell");
			}
		}
		catch (Exception exception)
		{
			LogSafe(LogLevel.Fatal, String.Format("Keyboard Exception: {0}", exception), "Shell");
		}
	}

	#endregion

	/// <summary>
	/// The first exit request wins: later calls are ignored until Target returns to None. Each
	/// accepted request arms the 60-second restart timer.
	/// </summary>
	internal void ApplyExitSettings (WindowsContracts.ExitSettings exitsettings)
	{
		if (ExitSettings.Target != WindowsContracts.ExitTarget.None)
		{
			return;
		}

		ExitSettings = exitsettings;

		CreateRestartTimer();
	}

	internal void SetEmergencyMode (WindowsContracts.EmergencyMode emergencyMode)
	{
		mEmergency = emergencyMode;
		// Changes the arguments on the watchdog's current config. NotRecognized clears them
		// instead of passing /emergency=NotRecognized.
		mWatchdogManager.Config.Process.Arguments = mEmergency == WindowsContracts.EmergencyMode.NotRecognized
			? string.Empty
			: String.Format("/emergency={0}", mEmergency);
	}

	/// <summary>
	/// Reloads configuration and stops suppressing the task manager auto-launch before building the
	/// config. That call also re-evaluates mEmergency.
	/// </summary>
	private WatchdogConfig CreateConfigForWindowsExitPath ()
	{
		Initialize_ReadConfig();
		mSecurity.DesktopProtector.StopSurpressingTaskmgrAutoLaunch();

		return CreateConfigForNormalStart();
	}

	/// <summary>
	/// Does nothing at all, not even Application shutdown, if the logger client cannot be started,
	/// because every step uses the service proxies.
	/// </summary>
	private async void ShutdownShell ()
	{
		if (StartLoggerClient(false))
		{
			if (mKeyboardDriver.IsGarmeVanDriverActive)
			{
				mKeyboardDriver.DisableSpecializedBlocking();
			}
			this.InputAssistOff();

			bool taskmgranzeigen = true;
			bool forceExplorerrestart = false;

			// A Target matching either mask keeps the task manager flag false and skips the
			// Explorer restart. Otherwise an ExitShellOnly target sets taskmgranzeigen for Reboot
			// and forces an Explorer restart for Restart.
			if (((int)ExitSettings.Target & 7) == 7 || ((int)ExitSettings.Target & 11) == 11)
			{
				taskmgranzeigen = false;
				forceExplorerrestart = false;
			}
			else if ((ExitSettings.Target & WindowsContracts.ExitTarget.ExitShellOnly) == WindowsContracts.ExitTarget.ExitShellOnly)
			{
				taskmgranzeigen = ExitSettings.Type == WindowsContracts.ExitType.Reboot;
				forceExplorerrestart = ExitSettings.Type == WindowsContracts.ExitType.Restart;
			}

			// Presentation mode is switched to Silent on every shell shutdown, as well as when
			// autostart removal is requested.
			var removeAutostart = mRuntime.RunMode == GarmeVanRunMode.Presentation || ExitSettings.RemoveAutoStart;

			if (removeAutostart)
			{
				mRuntime.RunMode = GarmeVanRunMode.Silent;
			}

			if (ExitSettings.RemoveAutoStart)
			{
				try
				{
					RevertToSystemDefaultShell();
				}
				catch (Exception exception)
				{
					LogSafe(LogLevel.Error, String.Format(StringResolver.GetString(-1377065608), exception), "Shell");
				}
			}

			// When taskmgranzeigen is false, automatic shell start and keep-alive mode are turned
			// off so nothing brings the shell back.
			if (!taskmgranzeigen)
			{
				mRuntime.AllowAutomaticShellStart = false;
				mRuntime.StopKeepAliveMode();
			}

			if (forceExplorerrestart)
			{
				mSecurity.ExplorerProtector.ExplorerController.SuppressWindowsUi = false;
				// Awaited so Explorer is running again before the power or log-off steps below.
				await mSecurity.ExplorerProtector.ExplorerController.RestartExplorerShell(() => LogSafe(LogLevel.Debug, "Shut down task manager - if previously started", "Shell"));

				LogSafe(LogLevel.Debug, "Kill Watchdog - next Win 10 Lock screen will show", "Shell");
			}

			// Checked before mask 7, so a Target matching both takes this power-off path. It
			// returns without calling Application.Current.Shutdown.
			if (((int)ExitSettings.Target & 11) == 11)
			{
				try
				{
					if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
					{
						LogSafe(LogLevel.Debug, "GarmeVanService -- Reboot", "Shell");
						mSystem.Reboot();
					} else {
						LogSafe(LogLevel.Debug, "GarmeVanService -- ShutDown", "Shell");
						mSystem.Shutdown();
					}
				}
				catch (Exception up)
				{
					if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
					{
						LogSafe(LogLevel.Error, String.Format("GarmeVanService: Shutdown/Reboot failed, try to force: {0}", up), "Shell");
					}
					else
					{
						LogSafe(LogLevel.Error, String.Format("GarmeVanService: Shutdown failed, try to force: {0}", up), "Shell");
					}
				}

				try
				{
					// This direct ExitWindowsEx attempt runs even when the service call above
					// succeeded, after granting the privilege named by the resolved string.
					TokenUtils.GrantPrivilege(StringResolver.GetString(-1377065917));
					if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
					{
						User32.ExitWindowsEx(User32.ExitWindowsFlags.EWX_REBOOT | User32.ExitWindowsFlags.EWX_FORCEIFHUNG, Vanara.PInvoke.SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
					} else {
						User32.ExitWindowsEx(User32.ExitWindowsFlags.EWX_SHUTDOWN | User32.ExitWindowsFlags.EWX_FORCEIFHUNG, Vanara.PInvoke.SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
					}
				}
				catch (Exception up)
				{
					if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
					{
						LogSafe(LogLevel.Error, String.Format("Privilege: Shutdown/Reboot failed, try to force: {0}", up), "Shell");
					}
					else
					{
						LogSafe(LogLevel.Error, String.Format("Privilege: Shutdown failed, try to force: {0}", up), "Shell");
					}
				}

				return;
			}
			else if (((int)ExitSettings.Target & 7) == 7)
			{
				if (ExitSettings.Type == WindowsContracts.ExitType.Reboot)
				{
					LogSafe(LogLevel.Warning, "GarmeVanService: Kann Reboot nicht ausführen", "Shell");
				}
				TokenUtils.GrantPrivilege(StringResolver.GetString(-1377065917));
				User32.ExitWindowsEx(User32.ExitWindowsFlags.EWX_LOGOFF | User32.ExitWindowsFlags.EWX_FORCEIFHUNG, Vanara.PInvoke.SystemShutDownReason.SHTDN_REASON_FLAG_PLANNED);
			}

			Application.Current.Shutdown();
		}
	}

	/// <summary>
	/// Removes autostart by disabling the startup keyboard block, setting Explorer as the shell for
	/// the auto-logon user (if one is configured) and for the machine, and then disabling
	/// auto-logon.
	/// </summary>
	private void RevertToSystemDefaultShell ()
	{
		LogSafe(LogLevel.Debug, StringResolver.GetString(-1377066089), "Shell");

		if (mKeyboardDriver.IsGarmeVanDriverActive)
		{
			mKeyboardDriver.DisableFullKeyboardBlockOnStartup();
		}

		var autoLogonUserCredentials = mSystem.AutoLogonUserCredentials;
		if (autoLogonUserCredentials != null)
		{
			mSystem.SetShellReplacement(autoLogonUserCredentials, ShellType.WindowsExplorerShell);
		}

		mSystem.SetShellReplacementForMachine(ShellType.WindowsExplorerShell);
		mSystem.DisableAutoLogon();
	}

	/// <summary>
	/// Restores each accessibility setting captured at startup, undoing the hotkey changes made in
	/// Initialize_AccessibilityOptions.
	/// </summary>
	private void InputAssistOff ()
	{
		// StickyKeys
		if (mStartupStickyKeys.cbSize != 0)
		{
			SystemParametersInfo(SPI.SPI_SETSTICKYKEYS, ref mStartupStickyKeys, false, true);
		}
		// FilterKeys
		if (mStartupFilterKeys.cbSize != 0)
		{
			SystemParametersInfo(SPI.SPI_SETFILTERKEYS, ref mStartupFilterKeys, false, true);
		}
		// ToggleKeys
		if (mStartupToggleKeys.cbSize != 0)
		{
			SystemParametersInfo(SPI.SPI_SETTOGGLEKEYS, ref mStartupToggleKeys, false, true);
		}
		// MouseKeys
		if (mStartupMouseKeys.cbSize != 0)
		{
			SystemParametersInfo(SPI.SPI_SETMOUSEKEYS, ref mStartupMouseKeys, false, true);
		}
		// HighContrast
		if (mStartupHighContrast.cbSize != 0)
		{
			SystemParametersInfo(SPI.SPI_SETHIGHCONTRAST, ref mStartupHighContrast, false, true);
		}
	}
	
	/// <summary>
	/// For each accessibility feature, saves the current value and then clears its HOTKEYACTIVE
	/// flag, so the keyboard shortcut can no longer toggle the feature. A failed read leaves the
	/// saved struct zeroed, and it is not restored later.
	/// </summary>
	private void Initialize_AccessibilityOptions()
	{ 
		if (SystemParametersInfo(SPI.SPI_GETSTICKYKEYS, out STICKYKEYS stickyKeys))
		{
			mStartupStickyKeys = stickyKeys;
			stickyKeys.dwFlags &= ~SKF.SKF_HOTKEYACTIVE;
			SystemParametersInfo(SPI.SPI_SETSTICKYKEYS, ref stickyKeys, false, true);
		}
		
		if (SystemParametersInfo(SPI.SPI_GETFILTERKEYS, out FILTERKEYS filterKeys))
		{
			mStartupFilterKeys = filterKeys;
			filterKeys.dwFlags &= ~FKF.FKF_HOTKEYACTIVE;
			SystemParametersInfo(SPI.SPI_SETFILTERKEYS, ref filterKeys, false, true);
		}

		
		if (SystemParametersInfo(SPI.SPI_GETTOGGLEKEYS, out TOGGLEKEYS toggleKeys))
		{
			mStartupToggleKeys = toggleKeys;
			toggleKeys.dwFlags &= ~TKF.TKF_HOTKEYACTIVE;
			SystemParametersInfo(SPI.SPI_SETTOGGLEKEYS, ref toggleKeys, false, true);
		}
		
		if (SystemParametersInfo(SPI.SPI_GETMOUSEKEYS, out MOUSEKEYS mouseKeys))
		{
			mStartupMouseKeys = mouseKeys;
			mouseKeys.dwFlags &= ~MKF.MKF_HOTKEYACTIVE;
			SystemParametersInfo(SPI.SPI_SETMOUSEKEYS, ref mouseKeys, false, true);
		}
		
		if (SystemParametersInfo(SPI.SPI_GETHIGHCONTRAST, out HIGHCONTRAST highContrast))
		{
			mStartupHighContrast = highContrast;
			highContrast.dwFlags &= ~HCF.HCF_HOTKEYACTIVE;
			SystemParametersInfo(SPI.SPI_SETHIGHCONTRAST, ref highContrast, false, true);
		}
	}

	private bool StartLoggerClient (bool wait)
	{
		try
		{
			// An already started client returns true immediately. With wait set, Start gets 30000
			// and false; otherwise it gets int.MaxValue and true. Exceptions are turned into
			// false.
			return mLogClient.IsStarted || mLogClient.Start(wait ? 30000 : int.MaxValue, !wait);
		}
		catch (Exception)
		{
			return false;
		}
	}

	private bool StartMasterClient (bool wait)
	{
		// Same start rule as StartLoggerClient, applied to the master client.
		return mClient.IsStarted || mClient.Start(wait ? 30000 : int.MaxValue, !wait);
	}

	private void SaveCreateProcessDump (string sFehler)
	{
		if (!StartLoggerClient(false))
		{
			return;
		}

		try
		{
			if (!RegistryAccess.IsBeta)
			{
				// Outside beta, a dump needs a loaded config whose CreateProcessDumpOnFailure is
				// not false. Example: config loaded with the setting null gives dumpsDisabled
				// false, so the dump is written.
				var dumpsDisabled = mConfigLoader.CouldLoadConfig
				                    && mConfigLoader?.Config?.Debug?.CreateProcessDumpOnFailure == false;

				if (!mConfigLoader.CouldLoadConfig || dumpsDisabled)
				{
					if (mConfigLoader.CouldLoadConfig)
					{
						LogSafe(LogLevel.Info, StringResolver.GetString(-1377066381), "Shell");
					}
					else
					{
						LogSafe(LogLevel.Info, StringResolver.GetString(-1377066457), "Shell");
					}

					return;
				}
			}

			LogSafe(LogLevel.Info, StringResolver.GetString(-1377066279) + sFehler, "Shell");
			// Blocks the calling thread until the dump finishes; errors are logged as Fatal.
			mMiniDump.CreateFullGarmeVanProcessDump().GetAwaiter().GetResult();
		}
		catch (Exception exception)
		{
			LogSafe(LogLevel.Fatal, String.Format(StringResolver.GetString(-1377066332), exception), "Shell");
		}
	}

	#region Restart

	private void DisposeRestartTimer ()
	{
		// Safe to call when no timer exists; afterwards CreateRestartTimer can arm a new one.
		lock (mTimerLockObject)
		{
			mTimer?.Dispose();
			mTimer = null;
		}
	}

	private void CreateRestartTimer ()
	{
		lock (mTimerLockObject)
		{
			// Returns early if a timer already exists, so a repeated request does not restart the
			// 60-second countdown.
			if (mTimer != null)
			{
				return;
			}

			mTimer = new Timer(60000);
			mTimer.Elapsed += OnRestartTimerElapsed;

			// One-shot: with AutoReset false, Elapsed fires once, after 60000 ms.
			mTimer.AutoReset = false;
			mTimer.Enabled = true;
		}
	}

	#endregion
}
