/*
 * Implements IOsHelper's operating-system actions: reading the automatic-update notification level
 * through a lazily created COM object, logging off the physical console user, restarting, shutting
 * down, and setting the clock.
 */
using Dralevio.Common.Diagnostics;
using Dralevio.Common.TerminalServices;
using Dralevio.Common.Tools;
using GarmeVan.Remote.Client;
using System;
using WindowsUpdateTlb;

internal sealed class OsHelper : IOsHelper
{
    private object _windowsUpdateInstance;

    int IOsHelper.GetUpdateNotificationLevel()
    {
        return (int)((IAutomaticUpdates)GetWindowsUpdateInstance()).Settings.NotificationLevel;
    }

    void IOsHelper.LogoffUser()
    {
        // Throws when no session is attached to the physical console; errors raised by the logoff
        // itself are swallowed.
        if (!k_TerminalSession.TryGetForPhysicalConsole(out var session))
            throw new NoActiveUserSessionException("There is no any user session at the physical console.");

        try
        {
            session.LogoffUser();
        }
        catch
        {
            // ignored
        }
    }

    void IOsHelper.Restart()
    {
        k_ShutdownHelper.RestartWindows(true);
    }

    void IOsHelper.Shutdown()
    {
        k_ShutdownHelper.ShutdownWindows(true);
    }

    bool IOsHelper.SetSystemTime(DateTimeOffset dateTime)
    {
        // The offset is folded into UTC before the call, so 12:00+02:00 becomes 10:00 UTC.
        return DateTimeExt.SetSystemTime(dateTime.UtcDateTime);
    }

    private object GetWindowsUpdateInstance()
    {
        // The COM object is created from its ProgID once and reused on later calls.
        if (_windowsUpdateInstance == null)
        {
            var clsid = Type.GetTypeFromProgID("Microsoft.Update.AutoUpdate");
            _windowsUpdateInstance = Activator.CreateInstance(clsid);
        }

        return _windowsUpdateInstance;
    }
}
