using System;
using System.Diagnostics;
using System.IO;

internal sealed partial class RuntimeService
{
	/// <summary>
	/// Stops keep-alive and ends a running GarmeVan.exe (pending update detected, service stopping).
	/// </summary>
	private void StopRuntime()
	{
		StopKeepAliveMode();
		foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_garmeVanExePath)))
		{
			using (process)
			{
				try
				{
					process.Kill();
					_logger.Info($"Stopped GarmeVan process with PID {process.Id}.");
				}
				catch (Exception ex)
				{
					_logger.Warn($"Failed to stop GarmeVan process with PID {process.Id}: {ex.Message}");
				}
			}
		}
	}

	/// <summary>The running process with this id, or null when there is none.</summary>
	private static Process TryGetProcessById(int pid)
	{
		try
		{
			return Process.GetProcessById(pid);
		}
		catch (ArgumentException)
		{
			return null;
		}
	}
}
