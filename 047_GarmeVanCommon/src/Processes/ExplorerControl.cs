/*
 * Starts, classifies and stops the Windows shell by checking which processes own three key
 * windows. The State getter compares the owning process id and image path of the untitled window,
 * the shell window and the class-named window, and maps the result to None, Running, Broken or
 * BrokenNoShell. StartInternal clears any existing or broken shell, launches explorer.exe, waits
 * for State to report Running, then waits on a SharedWindow notification for that process id.
 * startupId_ is nonzero only while that handshake is pending. Exit keeps shutting the shell down
 * until no untitled window is left.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using NativeWin32;
using GarmeVan.Common.JsonRpc;
using GarmeVan.Common.Module;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Processes;
using Vanara.PInvoke;

namespace GarmeVan.Common.Processes
{
	internal sealed class ExplorerControl : GarmeVanProcess
	{
		/// <summary>
		/// Values produced only by the State getter, from window ownership checks.
		/// </summary>
		internal enum ExplorerState
		{
			None = 0,
			Running = 1,
			Broken = 2,
			BrokenNoShell = 3
		}

		private const string LogSource = nameof(ExplorerControl);
		/// <summary>
		/// Posted to the untitled window by RequestShellExit to ask the shell process to exit.
		/// </summary>
		private const uint ShellExitMessage = 0x5B4;

		/// <summary>
		/// Process id of the shell being started, set before the handshake wait and reset to 0 only
		/// after it succeeds, so it stays nonzero if the check after the wait throws.
		/// </summary>
		private uint startupId_;
		/// <summary>
		/// When set, each State read logs every intermediate check; it is enabled only around one
		/// State read after a failed start attempt.
		/// </summary>
		private bool debugPrint;

		/// <summary>
		/// Bounds each shutdown wait and the wait for the posted-exit process to end.
		/// </summary>
		private static readonly TimeSpan waitForExitTimeOut = TimeSpan.FromSeconds(5);

		public override bool IsStarted => State == ExplorerState.Running;

		/// <summary>
		/// True when the shell is Running and no start handshake is pending.
		/// </summary>
		internal bool ExplorerRanByUs()
		{
			return IsStarted && startupId_ == 0;
		}

		public override async Task Start()
		{
			using (var startupNotification = new SharedWindow())
			{
				await StartInternal(startupNotification).ConfigureAwait(false);
			}
		}

		internal async Task StartInternal(SharedWindow startupNotification)
		{
			// Up to three launch attempts; if none reaches Running, TimeoutException is thrown.
			for (int i = 0; i < 3; i++)
			{
				var state = State;
				if (state == ExplorerState.Running)
				{
					// A Running shell with startupId_ 0 is kept; a nonzero id means an earlier
					// handshake failed, so the shell is shut down and relaunched.
					if (startupId_ == 0) return;

					await ShutdownInternal(false).ConfigureAwait(false);
				}
				else if (state == ExplorerState.Broken || state == ExplorerState.BrokenNoShell)
				{
					await ShutdownInternal(false).ConfigureAwait(false);
				}

				TryCreateShell();

				if (await WaitUntil(IsThereShell, null, null).ConfigureAwait(false))
				{
					var processId = NativeMethods.GetWindowProcessId(FindUntitledWindow());
					startupId_ = processId;

					// After the notification, the check below confirms that the same process still
					// owns the untitled window and that the shell is still fully Running.
					await startupNotification.WaitAsync(processId, DefaultTimeout).ConfigureAwait(false);

					if (State != ExplorerState.Running || NativeMethods.GetWindowProcessId(FindUntitledWindow()) != processId)
					{
						throw new InvalidOperationException("We detected explorer running but not by us.");
					}

					startupId_ = 0;
					OnLogGenerated(LogEntry.Debug("startup completed", LogSource, LogType.GarmeVanGeneric));
					return;
				}
				
				OnLogGenerated(LogEntry.Debug("startup fail", LogSource, LogType.GarmeVanGeneric));
				debugPrint = true;
				OnLogGenerated(LogEntry.Debug($"State: {State}", LogSource, LogType.GarmeVanGeneric));
				debugPrint = false;
			}

			throw new TimeoutException("startup timeout");
		}

		public override async Task Exit()
		{
			// The loop ends only when no untitled window exists, so a shell that keeps surviving
			// keeps this looping.
			while (State != ExplorerState.None)
			{
				if (State == ExplorerState.Broken || State == ExplorerState.BrokenNoShell)
				{
					await ShutdownInternal(false).ConfigureAwait(false);
				}
				else
				{
					// A graceful request comes first, and the forced kill then removes any
					// explorer processes that are left.
					await ShutdownInternal(true).ConfigureAwait(false);
					await ShutdownInternal(false).ConfigureAwait(false);
				}
			}
		}

		public ExplorerState State
		{
			get
			{
				// Example: if the shell window is owned by pid 100 but the untitled window by pid
				// 200, sameShell is false and the result is Broken.
				var explorerWindow = FindUntitledWindow();

				if (debugPrint)
				{
					OnLogGenerated(LogEntry.Debug($"explorerWindow == IntPtr.Zero is {explorerWindow == HWND.NULL}", LogSource, LogType.GarmeVanGeneric));
				}

				if (explorerWindow == HWND.NULL) return ExplorerState.None;

				IntPtr shellWindow = NativeMethods.GetShellWindow();

				if (debugPrint)
				{
					OnLogGenerated(LogEntry.Debug($"shellWindow == IntPtr.Zero is {(HWND)shellWindow == HWND.NULL}", LogSource, LogType.GarmeVanGeneric));
				}

				if (shellWindow == IntPtr.Zero) return ExplorerState.BrokenNoShell;

				var taskbarWindow = FindWindowByClassName();
				var shellProcessId = NativeMethods.GetWindowProcessId((HWND)shellWindow);

				var sameShell = NativeMethods.GetWindowProcessId(explorerWindow) == shellProcessId;
				var sameTaskbar = NativeMethods.GetWindowProcessId(taskbarWindow) == shellProcessId;
				var tupleSame = sameShell && sameTaskbar;

				if (debugPrint)
				{
					OnLogGenerated(LogEntry.Debug($"IsSameGroup sameShell is {sameShell}", LogSource, LogType.GarmeVanGeneric));
					OnLogGenerated(LogEntry.Debug($"IsSameGroup sameTaskbar is {sameTaskbar}", LogSource, LogType.GarmeVanGeneric));
					OnLogGenerated(LogEntry.Debug($"IsSameGroup tupleSame is {tupleSame}", LogSource, LogType.GarmeVanGeneric));
				}

				if (tupleSame == false) return ExplorerState.Broken;

				// All three windows must belong to an image whose path ends in \explorer.exe; a
				// null path counts as no match.
				var isShell = NativeMethods.GetProcessPathFromWindowHandle((HWND)shellWindow)?.EndsWith(@"\explorer.exe", StringComparison.InvariantCultureIgnoreCase) ?? false;
				var isKioskShell = NativeMethods.GetProcessPathFromWindowHandle(explorerWindow)?.EndsWith(@"\explorer.exe", StringComparison.InvariantCultureIgnoreCase) ?? false;
				var isTaskBar = NativeMethods.GetProcessPathFromWindowHandle(taskbarWindow)?.EndsWith(@"\explorer.exe", StringComparison.InvariantCultureIgnoreCase) ?? false;
				var isValidState = isShell && isKioskShell && isTaskBar;
				if (debugPrint)
				{
					OnLogGenerated(LogEntry.Debug($"IsValidState isShell is {isShell}", LogSource, LogType.GarmeVanGeneric));
					OnLogGenerated(LogEntry.Debug($"IsValidState isKioskShell is {isKioskShell}", LogSource, LogType.GarmeVanGeneric));
					OnLogGenerated(LogEntry.Debug($"IsValidState isTaskBar is {isTaskBar}", LogSource, LogType.GarmeVanGeneric));
					OnLogGenerated(LogEntry.Debug($"IsValidState isValidState is {isValidState}", LogSource, LogType.GarmeVanGeneric));
				}

				if (isValidState == false) return ExplorerState.Broken;

				return ExplorerState.Running;
			}
		}

		/// <summary>
		/// if no shell is running returns true without doing anything.
		/// </summary>
		/// <param name="graceful"></param>
		private Task<bool> ShutdownInternal(bool graceful)
		{
			if (graceful) 
				return RequestShellExit();
			else
				return ForceShellShutdown();
		}

		/// <summary>
		/// Returns true at once when there is no untitled window; otherwise the result is whether
		/// State reaches None within the timeout.
		/// </summary>
		private async Task<bool> RequestShellExit()
		{
			var explorerWindow = FindUntitledWindow();
			if (explorerWindow == HWND.NULL) return true;

			var processId = NativeMethods.GetWindowProcessId(explorerWindow);
			var currentProcessId = ProcessEx.CurrentProcessId;

			// The exit message is never posted to this process itself, but the final wait for None
			// still runs.
			if (processId == currentProcessId)
			{
				OnLogGenerated(LogEntry.Error("shell window belongs to the current process", LogSource, LogType.GarmeVanGeneric));
			}
			else
			{
				OnLogGenerated(LogEntry.Debug($"requesting exit of shell process {processId} from process {currentProcessId}", LogSource, LogType.GarmeVanGeneric));
				User32.PostMessage(explorerWindow, ShellExitMessage, IntPtr.Zero, IntPtr.Zero);
				await WaitForProcessExit((int)processId, waitForExitTimeOut).ConfigureAwait(false);
			}

			return await WaitUntil(IsShuttingDown, waitForExitTimeOut, null).ConfigureAwait(false);
		}

		private Task<bool> ForceShellShutdown()
		{
			// Kills every process named explorer, not only the shell owner; a failure to kill one
			// is ignored and the rest are still tried.
			using (var processes = Process.GetProcessesByName("explorer").ToMultiDisposable())
			{
				if (processes.Any())
				{
					OnLogGenerated(LogEntry.Debug("shutting down running shell", LogSource, LogType.GarmeVanGeneric));
				}

				foreach (var process in processes)
				{
					try
					{
						process.TaskKill();
					}
					catch { }
				}
			}

			return WaitUntil(() => State == ExplorerState.None, waitForExitTimeOut, null);
		}

		private void TryCreateShell()
		{
			// If windir is unset, concatenating null gives the relative path \explorer.exe.
			var shellExe = Environment.GetEnvironmentVariable("windir") + @"\explorer.exe";

			OnLogGenerated(LogEntry.Debug("Trying to create shell: " + shellExe + " using system", LogSource, LogType.GarmeVanGeneric));

			// Launched through shell execute; the Process object is disposed right after starting,
			// which does not end the started process.
			using (var psi = new Process()
			{
				StartInfo =
				{
					FileName = shellExe,
					UseShellExecute = true
				}
			})
			{
				psi.Start();
			}
		}

		private bool IsThereShell()
		{
			return State == ExplorerState.Running;
		}

		private bool IsShuttingDown()
		{
			return State == ExplorerState.None;
		}

		internal bool IsRunning()
		{
			return State == ExplorerState.Running;
		}
	}
}
