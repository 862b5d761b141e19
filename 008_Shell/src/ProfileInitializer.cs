/*
 * Confirms the explorer shell has prepared the user profile. It runs the shell once with its
 * windows and live updates suppressed, requires it to exit within 30 seconds, then checks it is
 * still gone 30 seconds later. Success is stored on the controller. The delay and clock can be
 * injected and default to Task.Delay and Stopwatch.GetTimestamp.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;

internal sealed class ProfileInitializer
{
    #region Variables

    private readonly IExplorerController _explorerController;
    private readonly Func<bool> _isShellMissing;
    private readonly Func<Action> _suppressLiveUpdate;
    private readonly Func<int, Task> _delay;
    private readonly Func<long> _getTimestamp;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="explorerController"></param>
    /// <param name="isShellMissing"></param>
    /// <param name="suppressLiveUpdate"></param>
    public ProfileInitializer(
        IExplorerController explorerController,
        Func<bool> isShellMissing,
        Func<Action> suppressLiveUpdate,
        Func<int, Task> delay = null,
        Func<long> getTimestamp = null)
    {
        _explorerController = explorerController;
        _isShellMissing = isShellMissing;
        _suppressLiveUpdate = suppressLiveUpdate;
        _delay = delay ?? Task.Delay;
        _getTimestamp = getTimestamp ?? Stopwatch.GetTimestamp;
    }

    #endregion

    #region Functions

    public async Task<bool> InitializeAsync()
    {
        // An earlier success skips the whole sequence, including the 30-second recheck.
        if (_explorerController.HasInitializedProfile)
        {
            return true;
        }

        // Temporarily suppress creation of explorer host windows
        // Temporarily suppress any webpages that might open because of verification of the
        // shell process
        var oldSuppressWindowsExplorerWindowsUi = _explorerController.SuppressWindowsExplorerWindows;
        // This stays null until suppression has started, so the finally block only reverts what
        // was actually suppressed.
        Action revertLiveUpdate = null;
        try
        {
            _explorerController.SuppressWindowsUi = true;
            _explorerController.SuppressWindowsExplorerWindows = true;
            revertLiveUpdate = _suppressLiveUpdate();

            // Start the default explorer shell
            await _explorerController.StartExplorerShell(null);

            // Wait until the shell has exited
            var startTimestamp = _getTimestamp();
            while (!_isShellMissing())
            {
                // Ticks are divided by Stopwatch.Frequency to get seconds; e.g. at a frequency of
                // 10,000,000, 300,000,000 elapsed ticks give 30 seconds and fail.
                if ((_getTimestamp() - startTimestamp) / (double)Stopwatch.Frequency >= 30)
                {
                    // Verification failed - the shell is still running
                    return false;
                }

                await _delay(1000);
            }

            // Wait a while and check that the shell has not come back
            await _delay(30000);

            if (!_isShellMissing())
            {
                return false;
            }
        }
        finally
        {
            // The nested finally restores the explorer-window setting even if the revert action
            // throws.
            try
            {
                revertLiveUpdate?.Invoke();
            }
            finally
            {
                _explorerController.SuppressWindowsExplorerWindows = oldSuppressWindowsExplorerWindowsUi;
            }
        }

        // This is reached only when the shell exited and stayed gone; both false returns leave the
        // flag unset, so a later call retries.
        _explorerController.HasInitializedProfile = true;

        return true;
    }

    #endregion
}
