using System;
using System.Timers;
using GarmeVan.Configuration;
using System.Linq;
using Process = System.Diagnostics.Process;

namespace GarmeVan.Watchdog
{
	/// <summary>
	/// Watcher for measuring memory used by attached processes.
	/// </summary>
	public class MemoryWatcher : IDisposable
	{
		private MemoryWatcherConfig config;
		private DateTime? firstLimitIssueTime;
		private Timer watcherTimer;

		/// <summary>
		/// Called whenever the lmit is reached and the timeout on this limit is passed.
		/// </summary>
		public event WatchdogMemoryLimitReachedEventHandler LimitReached;

		/// <summary>
		/// Called when scan is complete.
		/// </summary>
		public event WatchdogMemoryScannedEventHandler Scanned;

		/// <summary>
		/// Called whenever asked to scan for memory watcher
		/// </summary>
		public event WatchdogMemoryScanningEventHandler Scanning;

		/// <summary>
		/// Disposes the watcher by stopping the watch memory timers.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Asks for all the processes which are attached to measure private memory usage
		/// and see whether there is an issue.
		/// </summary>
		/// <param name="triggerLimitReached"><c>false</c> to just do an inline scan. <c>true</c> to indicate whether
		/// to notify the limit reached event when there is an issue.</param>
		public void ScanMemory(bool triggerLimitReached)
		{
			// Callback for processes to measure
			Process[] allProcesses = null;
			Scanning?.Invoke(out allProcesses);

			// Nothing to scan for?
			if (allProcesses == null || allProcesses.Length == 0)
			{
				firstLimitIssueTime = null;
				return;
			}

			// Measure process memory and report back
			MeasureMemoryFromProcesses(allProcesses, triggerLimitReached);
		}

		/// <summary>
		/// Starts watching by initializing all the timers and defaults settings
		/// </summary>
		public void Start(MemoryWatcherConfig config)
		{
			Stop();

			this.config = config;
			firstLimitIssueTime = null;

			if (config == null ||
				config.MaxMemoryUsageInBytes == 0 ||
				config.WatchIntervalInSeconds == 0 ||
				config.Enabled == false)
			{
				return;
			}

			watcherTimer = new Timer
			{
				AutoReset = true,
				Interval = Math.Max(1, config.WatchIntervalInSeconds) * 1000
			};
			watcherTimer.Elapsed += WatcherTimer_Elapsed;
			watcherTimer.Start();
		}

		/// <summary>
		/// Stops the watching.
		/// </summary>
		public void Stop()
		{
			watcherTimer?.Dispose();
		}

		/// <summary>
		/// kernel function to measure the memory used by the processes
		/// </summary>
		/// <param name="processes"></param>
		/// <returns></returns>
		private ulong TotalMemoryUsageOf(Process[] processes)
		{
			ulong sum = 0;
			foreach (var process in processes)
			{
				try
				{
					sum += (ulong)process.PrivateMemorySize64;
				}
				catch
				{
					// Ignore, may have gone in the mean time
				}
			}

			return sum;
		}

		private void MeasureMemoryFromProcesses(Process[] allProcesses, bool triggerLimitReached)
		{
			var privateMemorySum = TotalMemoryUsageOf(allProcesses);

			// Notify memory used within the watcher
			Scanned?.Invoke(privateMemorySum);

			if (triggerLimitReached == false || config == null)
			{
				return;
			}

			// Check for the memory issue and notify limit reached
			if (privateMemorySum > (ulong)config.MaxMemoryUsageInBytes)
			{
				if (firstLimitIssueTime == null)
				{
					firstLimitIssueTime = DateTime.UtcNow;
				}

				if (firstLimitIssueTime.Value + TimeSpan.FromSeconds(config.TimeoutInSeconds) < DateTime.UtcNow)
				{
					LimitReached?.Invoke(privateMemorySum);
				}
			}
			else
			{
				firstLimitIssueTime = null;
			}
		}

		#region Event handling

		private void WatcherTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			ScanMemory(true);
		}

		#endregion
	}
}
