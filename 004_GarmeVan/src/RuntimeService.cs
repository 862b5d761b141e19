/*
 * Supervises the GarmeVan.exe runtime process on behalf of a service. In keep-alive mode it
 * attaches to a given process and watches it with a Pinger and the process Exited event. When that
 * process exits, it restarts it in the same session after a delay, and a ping timeout triggers a
 * full dump followed by a kill. Separately, when the run mode targets a user session and automatic
 * shell start is allowed, a one-shot two-minute timer kills every GarmeVan process, starts a new
 * one in the chosen session and rearms itself. PendingUpdateMonitor events stop or re-evaluate
 * this behaviour. Mutable state is guarded by _lock, while run mode and crash markers persist
 * through RegistryAccess.
 */
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Service;
using GarmeVan.Watchdog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using NativeWin32;
using Vanara.PInvoke;
using Timer = System.Timers.Timer;

internal sealed partial class RuntimeService : IServiceLifecycle, IGarmeVanServiceRuntime, IDisposable
{
	/// <summary>
	/// Guards the process, pinger, timer, keep-alive flag and restart ids. C# lock is reentrant, so
	/// nested calls such as StopKeepAliveMode into DisposePingerAndProcess on the same thread do
	/// not deadlock.
	/// </summary>
	private readonly object _lock = new object();
	private readonly IClientConnectionAuthorizator _connectionAuthorizator;
	private readonly IGarmeVanServiceLogger _logger;
	private readonly IGarmeVanServiceMiniDump _miniDump;
	private readonly string _garmeVanExePath;
	private readonly UserSessionManager _userSessionManager;

	/// <summary>
	/// Holds the id of the latest accepted restart request, taken from the counter on every start,
	/// stop and scheduled restart. For example, StartNextGarmeVan takes id 5 and StopKeepAliveMode
	/// then takes 6, so the delayed RestartGarmeVan(5) sees a mismatch and does nothing.
	/// </summary>
	private int _restartRequestId;
	private int _restartRequestIdCounter = 1;
	private bool _keepAliveModeIsEnabled;
	private Process _process;
	/// <summary>
	/// The session the tracked process runs in. A delayed restart only happens while the active
	/// user session still has this id.
	/// </summary>
	private uint _activeSessionIdAtRestarting;
	private bool _automaticShellStart = true;
	private Pinger _pinger;
	/// <summary>
	/// A non-null value means the repeating shell start is armed, which the code calls "freezed".
	/// </summary>
	private Timer _runModeRepeatingIntroTimer;
	/// <summary>
	/// These defaults are overwritten by StartKeepAliveMode and feed both the pinger configuration
	/// and the restart delay.
	/// </summary>
	private int _timeoutInSeconds = 180;
	private int _intervalSeconds = 60;
	private int _restartDelaySeconds = 30;
	private readonly PendingUpdateMonitor _updateStateTracker;

	public event NeedForcedCacheClearStateChangedEventHandler NeedForcedCacheClearStateChanged;

	internal RuntimeService(
		IGarmeVanServiceLogger logger,
		IGarmeVanServiceMiniDump miniDump,
		UserSessionManager userSessionManager,
		IClientConnectionAuthorizator connectionAuthorizator,
		PendingUpdateMonitor updateStateTracker)
	{
		_logger = logger;
		_miniDump = miniDump;
		_userSessionManager = userSessionManager;
		_connectionAuthorizator = connectionAuthorizator;
		_updateStateTracker = updateStateTracker;
		_updateStateTracker.UpdateStateDetected += OnUpdateStateTrackerUpdateStateDetected;
		// Resolved against the working directory at construction, so a later directory change does
		// not move it.
		_garmeVanExePath = Path.Combine(Directory.GetCurrentDirectory(), "GarmeVan.exe");
	}

	private void OnUpdateStateTrackerUpdateStateDetected(UpdateState updateState)
	{
		switch (updateState)
		{
			case UpdateState.PendingUpdateDetected:
				StopRuntime();
				break;
			case UpdateState.NoPendingUpdateDetected:
				// Re-evaluates whether the timer should be armed, then tells the shell over its
				// named pipe that the service has started.
				StopRuntimeAndFreezeRuntimeStart();
				UnfreezeAndStartRuntimeByUpdateState();
				break;
			case UpdateState.WaitingForPendingUpdateToFinish:
			case UpdateState.PendingUpdateFinished:
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(updateState), updateState, null);
		}
	}

	public void OnServiceStarting()
	{
		CheckGarmeVanHasCrashedAbnormally();
	}

	public void OnServiceStopping()
	{
		StopRuntime();
	}

	internal void SetPingerSuspended(bool isSuspended)
	{
		lock (_lock)
		{
			if (_pinger != null)
			{
				_pinger.IsSuspended = isSuspended;
			}
		}
	}

	public void Dispose()
	{
		StopFreezeRuntimeStart(true);
		lock (_lock)
		{
			if (_keepAliveModeIsEnabled)
			{
				StopKeepAliveMode();
			}
		}
	}

	/// <summary>
	/// The pipe client is given 1000 to start. Any failure is swallowed, so update-event handling
	/// never throws from here.
	/// </summary>
	private void UnfreezeAndStartRuntimeByUpdateState()
	{
		try
		{
			using (var client = NetPipeClient.MessageClient(GarmeVan.Common.Module.MessageServerNames.Shell, GarmeVanServicePublicData.GarmeVanDefaultNetPipeAccessAcl))
			{
				if (client.Start(1000))
				{
					client.GetProxy<IShell>().ReportGarmeVanServiceStarted();
				}
			}
		}
		catch
		{
			// ignored
		}
	}

	/// <summary>
	/// Three outcomes. While updating, the timer is only disarmed. If the run mode is active or
	/// GarmeVan session and automatic shell start is allowed, the timer is (re)armed, logging only
	/// when it was not already armed. Otherwise it is disarmed, logging the reason if it had been
	/// armed.
	/// </summary>
	private void StopRuntimeAndFreezeRuntimeStart()
	{
		lock (_lock)
		{
			if (_updateStateTracker.IsUpdating)
			{
				StopFreezeRuntimeStart(false);
				return;
			}

			var isShellStartFreezed = _runModeRepeatingIntroTimer != null;
			var shouldRunGarmeVanInTheShell = false;
			var currentRunMode = RunMode;
			if (currentRunMode == GarmeVanRunMode.RunOnActiveSession ||
			    currentRunMode == GarmeVanRunMode.RunOnGarmeVanSession)
			{
				shouldRunGarmeVanInTheShell = true;
			}

			if (shouldRunGarmeVanInTheShell && AllowAutomaticShellStart)
			{
				if (!isShellStartFreezed)
				{
					_logger.Info($"Freeze start of runtime by update state and start shell with runMode={currentRunMode}.");
				}

				// FreezeRuntimeStart disposes any existing timer first, so each call restarts the
				// full two-minute countdown.
				FreezeRuntimeStart();
				return;
			}

			if (isShellStartFreezed)
			{
				_logger.Info(shouldRunGarmeVanInTheShell
					? $"Stop freezing of runtime start and start runtime immediately because AllowAutomaticShellStart==false, runMode={currentRunMode}"
					: $"Stop freezing of runtime start and start runtime immediately because runMode={currentRunMode}");
			}

			StopFreezeRuntimeStart(false);
		}
	}

	/// <summary>
	/// disposeCompletely only decides whether the disposal is logged.
	/// </summary>
	private void StopFreezeRuntimeStart(bool disposeCompletely)
	{
		lock (_lock)
		{
			if (_runModeRepeatingIntroTimer != null)
			{
				_runModeRepeatingIntroTimer.Dispose();
				_runModeRepeatingIntroTimer = null;

				if (disposeCompletely)
				{
					_logger.Info("Timer was running and has been disposed.");
				}
			}
		}
	}

	public bool AllowAutomaticShellStart
	{
		get
		{
			return _automaticShellStart;
		}
		set
		{
			_automaticShellStart = value;
			// Changing the flag re-evaluates the timer immediately.
			StopRuntimeAndFreezeRuntimeStart();
		}
	}

	public GarmeVanRunMode RunMode
	{
		get { return RegistryAccess.RunMode; }
		set
		{
			// Persisted in the registry; the new mode takes effect on the timer at once.
			RegistryAccess.RunMode = value;
			StopRuntimeAndFreezeRuntimeStart();
		}
	}

	public void StopKeepAliveMode()
	{
		lock (_lock)
		{
			if (!_keepAliveModeIsEnabled)
			{
				return;
			}

			// Bumping the id invalidates any restart already waiting in RestartRequest.
			_restartRequestId = _restartRequestIdCounter++;
			_keepAliveModeIsEnabled = false;
			if (_process != null)
			{
				var pid = _process.Id;
				DisposePingerAndProcess();
				_logger.Info(string.Format("Terminated and Stopped GarmeVanProcess with PID {0}.", pid));
			}
			else
			{
				_logger.Info("Just Stopped GarmeVan.");
			}

			// An E_ACCESSDENIED result is treated as benign and only logged as a warning.
			if (Wer.WerRemoveExcludedApplication("GarmeVan.exe", true) == HRESULT.E_ACCESSDENIED)
			{
				_logger.Warn("GarmeVan was not part of excluded applications, but this is fine.");
			}

			// Leaving keep-alive mode may re-arm the shell timer if the run mode calls for it.
			StopRuntimeAndFreezeRuntimeStart();
		}
	}

	public void StartKeepAliveMode(int pid, long intervalInSeconds, long timeoutInSeconds, long restartDelayInSeconds)
	{
		// Disarms the shell timer before taking the lock, so keep-alive supervision and the timer
		// do not both start processes.
		StopFreezeRuntimeStart(true);

		lock (_lock)
		{
			if (_keepAliveModeIsEnabled)
			{
				if (_process != null)
				{
					// Requesting the pid that is already tracked makes the call idempotent.
					if (pid == _process.Id)
					{
						return;
					}

					_logger.Error("Unable to restart GarmeVan in KeepAlive mode because it's already running in KeepAlive mode with a different PID as the new one requested.");
					// Kills the currently tracked process, not the requested pid, then continues
					// below to attach to the new pid.
					KillGarmeVan(pid);
				}
				else
				{
					_logger.Error("1 Internal logic error (keepAlive=true but process==null), enforce to start GarmeVan with pid={process}.");
				}
			}
			else
			{
				_logger.Info(string.Format("Starting GarmeVan in KeepAlive mode with PID {0}.", pid));
			}

			_restartRequestId = _restartRequestIdCounter++;
			_keepAliveModeIsEnabled = true;
			_automaticShellStart = true;
			// Narrowed to int; used by EnablePingerAndProcessExitedMonitor and by RestartRequest
			// for the delay.
			_intervalSeconds = (int) intervalInSeconds;
			_timeoutInSeconds = (int) timeoutInSeconds;
			_restartDelaySeconds = (int) restartDelayInSeconds;

			if (Wer.WerAddExcludedApplication("GarmeVan.exe", true) == HRESULT.E_ACCESSDENIED)
			{
				_logger.Warn("GarmeVan was already part of excluded applications, as expected.");
			}

			// If no process can be resolved for the pid, the active session is recorded and a
			// delayed start is scheduled instead.
			_process = TryGetProcessById(pid);
			if (_process != null)
			{
				_activeSessionIdAtRestarting = (uint)_process.SessionId;
				EnablePingerAndProcessExitedMonitor();
			}
			else
			{
				_activeSessionIdAtRestarting = ProcessUtils.GetActiveSessionId();
				_logger.Error(
					string.Format("Failed to identify process associated with PID {0} in KeepAlive mode - to be fault tolerant trying to start process in active session.",
					pid));
				StartNextGarmeVan();
			}
		}
	}

	public uint RunGarmeVanOnce()
	{
		// Setting RunOnce disarms the shell timer, because it is not a session mode. While
		// updating, 0 is returned and nothing starts.
		RunMode = GarmeVanRunMode.RunOnce;
		if (_updateStateTracker.IsUpdating)
		{
			return 0;
		}

		_logger.Info("RunGarmeVanOnce of service called and runMode changed to run on active session.");
		var pid = ProcessUtils.StartProcessForActiveSession(_garmeVanExePath);
		_logger.Info(string.Format("GarmeVan started in active session with PID {0}.", pid));
		return pid;
	}

	public void ReportRuntimeIsRunning()
	{
		// Heartbeat that clears the success flag; CheckGarmeVanHasCrashedAbnormally relies on it
		// at service start.
		RegistryAccess.HasExitedSuccessfully = false;
		RegistryAccess.RuntimeTimestamp = DateTime.UtcNow.Ticks;
	}

	public void ReportRuntimeHasExitedSuccessfully()
	{
		RegistryAccess.HasExitedSuccessfully = true;
		RegistryAccess.RuntimeTimestamp = DateTime.UtcNow.Ticks;
	}

	public void CheckGarmeVanHasCrashedAbnormally()
	{
		// A timestamp of zero or less means nothing was ever reported. If the last report was not
		// a clean exit, an error dated at the last-seen time is logged, and the flag is then set
		// so it is logged once.
		if (RegistryAccess.RuntimeTimestamp <= 0 || RegistryAccess.HasExitedSuccessfully)
		{
			return;
		}

		var lastSeenTimestamp = new DateTime(RegistryAccess.RuntimeTimestamp, DateTimeKind.Utc);
		_logger.Log(LogLevel.Error,
			$"Runtime has exited unexpectedly, last time seen at {lastSeenTimestamp.ToLocalTime()}!",
			type: LogType.RuntimeEvent, dateTimeUTC: lastSeenTimestamp);
		RegistryAccess.HasExitedSuccessfully = true;
	}

	public bool NeedForcedCacheClear
	{
		get { return RegistryAccess.NeedForcedCacheClear; }
		set
		{
			// The registry write and the event only happen on an actual change.
			if (value == NeedForcedCacheClear)
			{
				return;
			}

			RegistryAccess.NeedForcedCacheClear = value;
			NeedForcedCacheClearStateChanged?.Invoke(value);
		}
	}

	private void FreezeRuntimeStart()
	{
		lock (_lock)
		{
			StopFreezeRuntimeStart(false);

			// don't start timer if we are already updating..
			if (_updateStateTracker.IsUpdating)
			{
				return;
			}

			// Fires once after 120 s because AutoReset is false; OnShellIntroTimerElapsed rearms
			// it.
			_runModeRepeatingIntroTimer = new Timer(120 * 1000); // after two minutes
			_runModeRepeatingIntroTimer.AutoReset = false;
			_runModeRepeatingIntroTimer.Elapsed += OnShellIntroTimerElapsed;
			_runModeRepeatingIntroTimer.Start();
		}
	}

	private void OnShellIntroTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		lock (_lock)
		{
			// Drops a tick that raced with a disarm.
			if (_runModeRepeatingIntroTimer == null)
			{
				return;
			}

			_logger.Warn("Timer Elapsed - starting to scan...");
			// we must ensure we do not start additional unwanted sk instances
			StopFreezeRuntimeStart(true);
			// Clearing the tracked process makes its Exited handler see a mismatch in
			// RestartGarmeVan(Process), so the kill below does not also trigger a keep-alive
			// restart.
			DisposePingerAndProcess();

			// pre-emptive kill
			try
			{
				using (var runningProcesses = Process.GetProcessesByName("GarmeVan").ToMultiDisposable())
				{
					if (runningProcesses.Length>0)
					{
						_logger.Error("Detected running GarmeVan process(es)...");
					}

					// Per-process kill failures are logged and skipped; only an error enumerating
					// processes is rethrown.
					foreach (var process in runningProcesses)
					{
						try
						{
							_logger.Error("Trying to kill " + process.Id);
							process.Kill();
							try
							{
								process.WaitForExit();
							}
							catch
							{
								// ignored
							}
						}
						catch (Exception ex)
						{
							_logger.Error("Error trying to kill " + process.Id + " - " + ex);
							// ignored
						}
					}
				}
			}
			catch (Exception generalError)
			{
				_logger.ShouldNotHappen("Int. Error trying to kill " + generalError);
				throw;
			}

			SessionInfo desiredUserSessionInfo;
			try
			{
				var currentRunMode = RunMode;
				switch (currentRunMode)
				{
					case GarmeVanRunMode.RunOnActiveSession:
						desiredUserSessionInfo = _userSessionManager.GetActiveUserSessionInfo();
						break;
					case GarmeVanRunMode.RunOnGarmeVanSession:
						desiredUserSessionInfo = _userSessionManager.GetGarmeVanUserSessionInfo();
						break;
					default:
						_logger.Info($"Not starting due to runMode = {currentRunMode}");
						// Returns without rearming, so the timer stays off for other run modes.
						return;
				}
			}
			catch (Exception sessionError)
			{
				_logger.ShouldNotHappen("Int. Error trying to find session " + sessionError);
				throw;
			}

			// A null session still rearms the timer, so the next tick tries again.
			if (desiredUserSessionInfo != null)
			{
				_logger.Warn("Timer Elapsed - enforce to start sk in any case...");
				ProcessUtils.StartProcessForSession(desiredUserSessionInfo.SessionId, _garmeVanExePath);
			}

			FreezeRuntimeStart();
		}
	}

	/// <summary>
	/// Returns false when the process had already exited, in which case the restart path was
	/// entered directly. It returns true otherwise, including when HasExited throws. With the
	/// defaults, the grace period is 180 s and the interval and ping timeout are 60 s.
	/// </summary>
	private bool EnablePingerAndProcessExitedMonitor()
	{
		var behavior = new PingBehaviorConfig
		{
			Name = "Runtime Pinger",
			GracePeriodInSeconds = _timeoutInSeconds,
			IntervalInSeconds = _intervalSeconds,
			PingTimeOutInSeconds = _intervalSeconds
		};

		_pinger = new Pinger("GarmeVan", true);
		_pinger.TimedOut += OnPingerTimedOut;
		_pinger.Start(behavior, _process, _connectionAuthorizator);

		var process = _process;
		// Captures the local so RestartGarmeVan can tell whether this exact process is still the
		// tracked one.
		process.Exited += (sender, args) => RestartGarmeVan(process);
		process.EnableRaisingEvents = true;

		try
		{
			// Covers an exit that happened before EnableRaisingEvents took effect.
			if (process.HasExited)
			{
				RestartGarmeVan(process);
				return false;
			}
		}
		catch
		{
			return true;
		}

		return true;
	}

	private void RestartGarmeVan(Process oldProcess)
	{
		lock (_lock)
		{
			// Exits of processes that were already replaced or dropped are only logged.
			if (_process != oldProcess)
			{
				_logger.Info(
					string.Format(
						"Process with Id {0} exited with code {1} but was not observed by us and hence ignored. Not restarting.",
						oldProcess.Id,
						oldProcess.ExitCode));
				return;
			}

			if (_keepAliveModeIsEnabled)
			{
				_logger.Warn(
					string.Format(
						"Process with Id {0} exited with code {1} - we are in KeepAlive mode, so restarting GarmeVan in activeSession.",
						oldProcess.Id,
						oldProcess.ExitCode));
				StartNextGarmeVan();
				return;
			}

			_logger.Info(
				string.Format("Process with Id {0} exited with code {1} - not restarting, not in KeepAlive mode.", oldProcess.Id,
					oldProcess.ExitCode));
		}
	}

	private void DisposePingerAndProcess()
	{
		lock (_lock)
		{
			// Keyed on _process; the pinger is disposed along with it.
			if (_process == null)
			{
				return;
			}

			_pinger.Dispose();
			_pinger = null;
			_process.Dispose();
			_process = null;
		}
	}

	private void OnPingerTimedOut(Pinger pinger)
	{
		lock (_lock)
		{
			// Ignores timeouts from a pinger that has since been replaced or disposed.
			if (_process == null || pinger != _pinger)
			{
				// we already restarted because we have detected the process is gone in the meanwhile!
				return;
			}

			_logger.Warn(string.Format("GarmeVan with pid {0} timeout detected - generating a minidump and return to old schedule with killing sk...", _process.Id));

			// Captured so the continuation, which runs outside the lock after the dump, acts on
			// this process even if _process changes.
			var processToKill = _process;
			_miniDump.CreateFullGarmeVanProcessDump().ContinueWith(
				task =>
				{
					if (task.IsFaulted)
					{
						_logger.Warn($"Failed to generate minidump for GarmeVan process: {task.GetFlatException()} -> killing as fallback solution");
					}
					else
					{
						_logger.Warn("GarmeVan Timeout behavior - restarting now and hope the best...");
					}

					try
					{
						if (!processToKill.HasExited)
						{
							_logger.Info("GarmeVan seems to be running - killing now...");
							processToKill.Kill();
						}
						else
						{
							_logger.Info("GarmeVan seems to be hung - being more graceful in editor Environment, runtime stays hung...");
						}
					}
					catch
					{
						// ignore
					}
				});
		}
	}

	/// <summary>
	/// Any failure to kill or wait is logged and swallowed so StartKeepAliveMode can continue.
	/// </summary>
	private void KillGarmeVan(int requestedPid)
	{
		try
		{
			var oldProcessId = _process.Id;
			_logger.Error($"Detected running GarmeVan process (PID {oldProcessId}) and trying to kill again because we need a differnt PID {requestedPid}..");
			_process.Kill();

			try
			{
				_process.WaitForExit();
			}
			catch
			{
				// ignored
			}

			DisposePingerAndProcess();
		}
		catch
		{
			_logger.Error($"Failed to kill and start GarmeVan - ignored for retry process. requestedPid={requestedPid}..");
		}
	}

	private void StartNextGarmeVan()
	{
		var restartRequest = new RestartRequest() 
		{ 
			owner = this 
		};

		lock (_lock)
		{
			// The new id supersedes earlier pending requests; the delay runs on the thread pool,
			// not under the lock.
			restartRequest.restartRequestId = _restartRequestId = _restartRequestIdCounter++;
			_logger.Info($"Detected crashed GarmeVan process...waiting {_restartDelaySeconds} seconds before restart to avoid cpu-load.");
			Task.Run(restartRequest.RunRestartAsync);
		}
	}

	private sealed class RestartRequest
	{
		public RuntimeService owner;
		public int restartRequestId;

		internal async Task RunRestartAsync()
		{
			// The delay is read when the task runs, so it reflects the latest keep-alive settings.
			await Task.Delay(TimeSpan.FromSeconds(owner._restartDelaySeconds)).ConfigureAwait(false);
			owner.RestartGarmeVan(restartRequestId);
		}
	}

	private void RestartGarmeVan(int restartId)
	{
		lock (_lock)
		{
			// A stale id or an update in progress makes the restart a no-op.
			if (_restartRequestId != restartId)
			{
				return;
			}

			if (_updateStateTracker.IsUpdating)
			{
				return;
			}

			DisposePingerAndProcess();
			_logger.Info("Restarting GarmeVan in KeepAlive mode.");
			var activeSessionId = _userSessionManager.GetActiveUserSessionInfo()?.SessionId;

			// A nullable comparison: with no active session, or after a switch from session 1 to
			// session 2, the values differ and no restart happens.
			if (activeSessionId == _activeSessionIdAtRestarting)
			{
				var pid = ProcessUtils.StartProcessForSession(_activeSessionIdAtRestarting, _garmeVanExePath);
				_process = TryGetProcessById((int)pid);
				if (_process != null)
				{
					// A false result means the new process had already exited and another restart
					// was already scheduled.
					if (EnablePingerAndProcessExitedMonitor())
					{
						_logger.Info(string.Format("Started GarmeVan in KeepAlive mode with PID {0}.", pid));
					}
				}
				else
				{
					_logger.Error(
						string.Format(
							"Failed to identify new process associated with PID {0} in KeepAlive mode - trying a restart with kill in PID generations before.",
							pid));
					// Schedules a further delayed attempt under a new id.
					StartNextGarmeVan();
				}
			}
			else
			{
				_logger.Warn("Not restarting GarmeVan - active SessionId differs from the last session id.");
			}
		}
	}

	public bool IsGarmeVanRunning(int sessionId)
	{
		lock (_lock)
		{
			// Only the tracked keep-alive process counts; processes started by the shell timer or
			// RunGarmeVanOnce are not tracked here.
			return _process != null && _process.SessionId == sessionId;
		}
	}
}
