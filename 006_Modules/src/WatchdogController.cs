/*
 * Starts and stops one watchdog that launches and tracks processes, and turns its start into a
 * task. StartAsync creates the watchdog under a lock and wires its events. Its task completes when
 * the main process starts or when the start fails, while the start itself runs on a pool thread.
 * Exit events reach AllProcessesExited subscribers, but only main-process starts reach
 * ProcessStarted. StopAsync waits for the pending start, then stops and disposes the watchdog and
 * clears the task so a later start builds a new one.
 */
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Watchdog;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

internal sealed class WatchdogController : IDisposable
{
	private readonly IGarmeVanServiceProcesses skServiceProcesses;

	private readonly WatchdogConfig watchdogConfig;

	private readonly ILogger logger;

	/// <summary>
	/// Guards actionTask and watchdog between start and stop.
	/// </summary>
	private readonly object syncObj = new object();

	/// <summary>
	/// Non-null from start until stop; every StartAsync caller gets this same task.
	/// </summary>
	private Task actionTask;

	private GarmeVan.Watchdog.Watchdog watchdog;

	private WatchdogProcessEventHandler processStarted;

	private WatchdogAllProcessesExitedEventHandler allProcessesExited;

	public WatchdogController(IGarmeVanServiceProcesses skServiceProcesses, ILogger logger, WatchdogConfig watchdogConfig = null)
	{
		this.skServiceProcesses = skServiceProcesses;
		this.logger = logger;
		this.watchdogConfig = watchdogConfig;
	}

	/// <summary>
	/// Lock-free add and remove: the new combined delegate is swapped in only if the field still
	/// holds the value read, and the loop retries if another thread changed it.
	/// </summary>
	public event WatchdogProcessEventHandler ProcessStarted
	{
		add
		{
			WatchdogProcessEventHandler current = processStarted;
			WatchdogProcessEventHandler expected;
			do
			{
				expected = current;
				WatchdogProcessEventHandler updated = (WatchdogProcessEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref processStarted, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			WatchdogProcessEventHandler current = processStarted;
			WatchdogProcessEventHandler expected;
			do
			{
				expected = current;
				WatchdogProcessEventHandler updated = (WatchdogProcessEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref processStarted, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public event WatchdogAllProcessesExitedEventHandler AllProcessesExited
	{
		add
		{
			WatchdogAllProcessesExitedEventHandler current = allProcessesExited;
			WatchdogAllProcessesExitedEventHandler expected;
			do
			{
				expected = current;
				WatchdogAllProcessesExitedEventHandler updated = (WatchdogAllProcessesExitedEventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange(ref allProcessesExited, updated, expected);
			}
			while ((object)current != expected);
		}
		remove
		{
			WatchdogAllProcessesExitedEventHandler current = allProcessesExited;
			WatchdogAllProcessesExitedEventHandler expected;
			do
			{
				expected = current;
				WatchdogAllProcessesExitedEventHandler updated = (WatchdogAllProcessesExitedEventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange(ref allProcessesExited, updated, expected);
			}
			while ((object)current != expected);
		}
	}

	public ProcessHelpers ProcessHelpers
	{
		get
		{
			return watchdog?.ProcessHelpers;
		}
	}

	private string GetSource()
	{
		return "GarmeVan.Watchdog - " + (watchdog?.AppName);
	}

	public Task StartAsync(WatchdogConfig wdConfig = null)
	{
		// The argument overrides the config from construction; with neither, the call throws
		// before any state changes.
		WatchdogConfig config = wdConfig ?? watchdogConfig;
		if (config == null)
		{
			throw new ArgumentNullException(StringResolver.GetString(-1889602657));
		}
		TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();
		lock (syncObj)
		{
			// A repeated start returns the existing task, even with another config, and drops the
			// new completion source.
			if (actionTask != null)
			{
				return actionTask;
			}
			watchdog = new GarmeVan.Watchdog.Watchdog();
			watchdog.AllProcessesExited += delegate (WatchdogProcessExitedEventArgs args)
			{
				// A restart request is only logged here; the args pass on unchanged.
				if (args.RestartWhenPossible)
				{
					logger.Debug(StringResolver.GetString(-1889602799), GetSource());
				}
				allProcessesExited?.Invoke(args);
			};
			watchdog.MainProcessStartFailed += delegate (Exception ex)
			{
				logger.Error(string.Format(StringResolver.GetString(-1889602730), ex), GetSource());
				// The TrySet calls let the first outcome (main start, start failure or thrown
				// exception) settle the task, and later ones are ignored.
				completionSource.TrySetException(ex);
			};
			watchdog.ProcessStarted += delegate (Process process, ProcessType type)
			{
				if (type != ProcessType.Main)
				{
					return;
				}
				processStarted?.Invoke(process, type);
				completionSource.TrySetResult(true);
			};
			actionTask = completionSource.Task;
		}
		// Start runs off the caller's thread, and any exception from it faults the returned task.
		Task.Run((Action)delegate
		{
			try
			{
				watchdog.ProcessHelpers = ServiceProcessHelper.GetInstance(skServiceProcesses);
				watchdog.Start(config, null);
			}
			catch (Exception ex)
			{
				completionSource.TrySetException(ex);
			}
		});
		return actionTask;
	}

	private void LogProcessExited(Process process, ProcessType type)
	{
		int? exitCode = null;
		// ExitCode throws if the process has not exited or cannot be queried; the code then stays
		// null and the message omits it.
		try
		{
			exitCode = process.ExitCode;
		}
		catch
		{
		}
		logger.Verbose(!exitCode.HasValue ? StringResolver.GetString(-1889602574) + DescribeProcess(process, type) + StringResolver.GetString(-1889602623) : string.Format(StringResolver.GetString(-1889602670), DescribeProcess(process, type), exitCode.Value), GetSource());
	}

	private void LogProcessStopped(Process process, ProcessType type)
	{
		logger.Verbose(StringResolver.GetString(-1889602574) + DescribeProcess(process, type) + StringResolver.GetString(-1889602608), GetSource());
	}

	internal static string DescribeProcess(Process process, ProcessType? type = null)
	{
		string name = StringResolver.GetString(-1889603552);
		// Name and id can each fail for a process that ended or never started, so each falls back
		// to fixed text separately.
		try
		{
			name = process.ProcessName;
		}
		catch
		{
		}
		int? id = null;
		try
		{
			id = process.Id;
		}
		catch
		{
		}
		string idText = id?.ToString() ?? StringResolver.GetString(-1889603554);
		if (type.HasValue)
		{
			return string.Format(StringResolver.GetString(-1889603536), idText, name, type);
		}
		return idText + StringResolver.GetString(-1889603478) + name + StringResolver.GetString(-1889603485);
	}

	private void StopActionTask()
	{
		lock (syncObj)
		{
			if (actionTask != null)
			{
				actionTask = null;
				// Clearing actionTask lets the StopAsync loop end and lets a new start build a
				// fresh watchdog.
				watchdog?.Stop();
				watchdog?.Dispose();
				watchdog = null;
			}
		}
	}

	public async Task StopAsync()
	{
		// Repeats until no task remains, first waiting for the current start to succeed or fail; a
		// start error is ignored because stopping goes ahead either way.
		while (true)
		{
			lock (syncObj)
			{
				if (actionTask == null)
				{
					return;
				}
			}
			try
			{
				await actionTask.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception)
			{
			}
			await Task.Run((Action)StopActionTask).ConfigureAwait(continueOnCapturedContext: false);
		}
	}

	public void Dispose()
	{
		// Blocks the calling thread until StopAsync finishes.
		StopAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
			.GetResult();
	}
}
