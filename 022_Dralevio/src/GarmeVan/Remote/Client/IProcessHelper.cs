using System;
using System.Diagnostics;

namespace GarmeVan.Remote.Client;

/// <summary>
/// Exposes methods to work with Processes.
/// </summary>
public interface IProcessHelper
{
  Process? FindProcessByName(int? sessionId, string processNameWildcard);

  Process? FindProcessByPath(int? sessionId, string executablePath, string? arguments);

  bool SetMainWindowTopMost(Process startedProcess);

  /// <summary>
  /// Creates a SystemProcess instance with the window visible in the Physical Console session.
  /// </summary>
  /// <param name="mb_StartAsSystem">True if the process should be started as system with opening the desktops, false otherwise.</param>
  /// <param name="mk_StartInfo">The standard .NET Process start-info.</param>
  Process StartVisibleInConsoleSession(bool mb_StartAsSystem, ProcessStartInfo mk_StartInfo);

  /// <summary>
  /// Waits in the loop until the <paramref name="utcWaitTill"/> time.
  /// </summary>
  /// <remarks>
  /// Breaks early if the window is present or if process exited.
  /// Returns true if the window has been found/created before the utcWaitTill
  /// </remarks>
  bool WaitForMainWindow(Process process, DateTime utcWaitTill);

  /// <returns>True if the process is 32bit on 64bit processor</returns>
  bool IsCurrentProcess32BitOn64BitProcessor();
}
