/*
 * Suspends, reboots or shuts down the machine, and applies power settings through a remote service
 * proxy. The display and runtime services are taken from the DI container on first use and then
 * kept in fields. ApplyPowerManagementSettings resolves a named MessageClient and stores it.
 * Dispose reads that stored client, so settings are restored only if Apply ran and the client was
 * started. SuspendMachine raises Suspended and turns displays off, blocks in SetSuspendState until
 * the machine returns, then raises Resumed and switches displays back on.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Maintenance;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Vanara.PInvoke;
using GarmeVan.Modules.Contracts;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;
namespace GarmeVan.Modules.Maintenance
{
	public class Maintenance : IMaintenance, IDisposable
	{
		private readonly IContainer _container;

		private readonly GarmeVanConfig _config;

		private readonly ILogger _logger;

		private IDisplays _displays;

		private IRuntime _runtime;

		private MessageClient _messageClient;

		public event SuspendedEventHandler Suspended;

		public event ResumedEventHandler Resumed;

		public Maintenance(ILogger logger, IContainer container, GarmeVanConfig config)
		{
			_config = config;
			_container = container;
			_logger = logger;
		}

		private IDisplays GetDisplays()
		{
			// The field is set only after a successful resolve, so a throwing resolve is tried
			// again on the next call.
			return _displays ?? (_displays = _container.Resolve<IDisplays>(IfUnresolved.Throw));
		}

		private IRuntime GetRuntime()
		{
			return _runtime ?? (_runtime = _container.Resolve<IRuntime>(IfUnresolved.Throw));
		}

		public void ApplyPowerManagementSettings()
		{
			// The field is overwritten on each call; Dispose later uses whichever client was
			// stored last.
			_messageClient = _container.Resolve<MessageClient>("PublicIn-kiosk");
			if (_messageClient.IsStarted)
			{
				PowerManagementSetting[] array = _messageClient.GetProxy<IGarmeVanServiceSystem>().ApplyPowerManagementSettings(_config.System.PowerSettings.DisableHibernateIdleTimeout, _config.System.PowerSettings.DisableSleepIdleTimeout, _config.System.PowerSettings.DisableDisplayIdleTimeout);
				// The service returns the settings it could not apply, and a non-empty result is
				// only logged.
				if (CollectionChecks.HasItemsArray(array))
				{
					_logger.Warn("Some power management settings could not be applied: " + string.Join(", ", array.Select((PowerManagementSetting a) => a.ToString())) + ". 'powercfg' might require Admin elevation. Starting GarmeVan shell as Admin might be necessary.");
				}
			}
		}

		public Task ApplyPowerManagementSettingsAsync()
		{
			// Runs the synchronous method on a thread-pool thread, so its exceptions surface
			// through the returned Task.
			return Task.Run(ApplyPowerManagementSettings);
		}

		public void SuspendMachine(int wakeUpInSeconds = 0)
		{
			if (wakeUpInSeconds == 0)
			{
				_logger.Info("Preparing to start suspend standby...", StringResolver.GetString(-1889602374), LogType.SystemSuspend, null);
			}
			else
			{
				_logger.Info(string.Format("Preparing to start suspend standby, system will wake up in {0} seconds...", wakeUpInSeconds), StringResolver.GetString(-1889602374), LogType.SystemSuspend, null);
			}
			this.Suspended?.Invoke();
			GetDisplays().ReportDisplaysOff();
			bool suspended;
			// Only a positive value arms a wake timer, e.g. 60 sets it to now plus 60 seconds. A
			// negative value logs the wake-up message but suspends without a timer.
			if (wakeUpInSeconds > 0)
			{
				using WakeFromStandby wakeFromStandby = new WakeFromStandby();
				// Timer failures are logged instead of thrown, so the suspend still goes ahead.
				wakeFromStandby.WakeFailed += delegate(WakeFromStandby sender, Exception e)
				{
					_logger.Warn($"Failed to set wake-up timer: {e}");
				};
				wakeFromStandby.SetWakeUpTime(DateTime.Now + TimeSpan.FromSeconds(wakeUpInSeconds));
				// SetSuspendState returns once the system has resumed or the request failed, and
				// the timer is disposed after that.
				suspended = PowrProf.SetSuspendState(hibernate: false, forceCritical: true, disableWakeEvent: false);
			}
			else
			{
				suspended = PowrProf.SetSuspendState(hibernate: false, forceCritical: true, disableWakeEvent: false);
			}
			// Both outcomes continue to Resumed and SwitchDisplaysOn, so subscribers always see
			// Resumed after Suspended.
			if (!suspended)
			{
				_logger.Warn($"Standby request could not be executed: {Kernel32.GetLastError()}", StringResolver.GetString(-1889602374), LogType.SystemResume, null);
			}
			else
			{
				_logger.Info("GarmeVan is resuming...", StringResolver.GetString(-1889602374), LogType.SystemResume, null);
			}
			this.Resumed?.Invoke();
			GetDisplays().SwitchDisplaysOn();
		}

		public void RebootMachine()
		{
			_logger.Info("Preparing to reboot...");
			IRuntime iRuntime = GetRuntime();
			ExitSettings exitSettings = new ExitSettings();
			exitSettings.Reason = "Maintenance Reboot";
			exitSettings.Target = ExitTarget.Schedule;
			exitSettings.Type = ExitType.Reboot;
			// The runtime carries out the exit; this method only describes it as a scheduled
			// reboot.
			iRuntime.Exit(exitSettings);
		}

		public void ShutdownMachine()
		{
			_logger.Info("Preparing to shut down...");
			IRuntime iRuntime = GetRuntime();
			ExitSettings exitSettings = new ExitSettings();
			exitSettings.Reason = "Maintenance Shutdown";
			exitSettings.Target = ExitTarget.Schedule;
			exitSettings.Type = ExitType.Shutdown;
			iRuntime.Exit(exitSettings);
		}

		public void Dispose()
		{
			// If Apply never ran, the field is null and nothing is restored.
			if (_messageClient?.IsStarted == true)
			{
				_messageClient.GetProxy<IGarmeVanServiceSystem>().RestorePowerManagementSettings();
			}
		}
	}
}
