/*
 * Switches the desktop between the Explorer shell and a custom shell session, and forwards log
 * entries from both through its own LogGenerated event. Each switch method loops with no attempt
 * limit, stopping the other shell and starting the requested one until both state checks agree.
 * ExitShell stops both shells, pausing between rounds.
 */
using System;
using System.Threading.Tasks;
using NativeWin32;
using GarmeVan.Common.JsonRpc;
using GarmeVan.Common.Processes;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Shell.CustomShell;
using Vanara.PInvoke;

namespace GarmeVan.Common.Shell
{
  public class ShellController : ILogGenerator
  {
    private readonly ExplorerControl _explorerShell;
    private readonly GarmeVanShellProcess _userSession;
    public ShellController(Func<ICustomShellWindow> customShellCreator)
    {
      _explorerShell = new ExplorerControl();
      _explorerShell.LogGenerated += ShellOnLogGenerated;
      _userSession = new GarmeVanShellProcess(customShellCreator);
      _userSession.LogGenerated += ShellOnLogGenerated;
    }

    public ICustomShellWindow CustomShellWindow => _userSession.CustomShellWindow;
    public HWND ShellWindowHandle => NativeMethods.GetShellWindow();

    public bool IsExplorerShell => _explorerShell.IsStarted;

    public bool IsCustomShell => _userSession.IsStarted;

    #region ILogGenerator

    private void ShellOnLogGenerated(LogEntry logEntry)
    {
      Log(logEntry);
    }

    #endregion

    public async Task StartExplorerShell()
    {
      // Returns early when the custom session is off and Explorer is already running, so no
      // restart happens.
      if (!_userSession.IsStarted && _explorerShell.IsRunning())
      {
        return;
      }

      // The loop runs inside the using block, so the TempEnvironmentVariable stays alive while
      // Explorer starts and is disposed only once the loop ends.
      using (var tempEnvironment = new TempEnvironmentVariable())
      {
        // The loop tests IsRunning() here, not IsStarted, when deciding whether Explorer is up.
        while (_userSession.IsStarted || !_explorerShell.IsRunning())
        {
          await _userSession.Exit().ConfigureAwait(false);
          await _explorerShell.Start().ConfigureAwait(false);
        }
      }
    }

    public async Task StartCustomShell()
    {
      while (!_userSession.IsStarted || _explorerShell.IsStarted)
      {
        await _explorerShell.Exit().ConfigureAwait(false);

        await _userSession.Start().ConfigureAwait(false);

        // If Explorer's state is not None after the custom shell starts, the code logs a warning
        // and exits Explorer again before the loop re-checks.
        if (_explorerShell.State != ExplorerControl.ExplorerState.None)
        {
          Log(LogEntry.Warn("Could not stop ExplorerShell", "ShellController.StartCustomShell"));
          await _explorerShell.Exit().ConfigureAwait(false);
        }
      }
    }

    public async Task ExitShell()
    {
      while (_userSession.IsStarted || _explorerShell.IsStarted)
      {
        await _explorerShell.Exit().ConfigureAwait(false);
        await _userSession.Exit().ConfigureAwait(false);
        // Waits one second before re-checking both shells.
        await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
      }
    }

    #region Event LogGenerated
    public event LogGeneratedEventHandler LogGenerated;

    protected void Log(LogEntry logEntry)
    {
      LogGenerated?.Invoke(logEntry);
    }

    #endregion

  }
}
