using System;
using GarmeVan.Configuration;
using GarmeVan.Watchdog;

internal static class ProcessLaunchHelpers
{
    /// <summary>
    /// Creates a process config that can be used to start a UWP app.
    /// </summary>
    public static ProcessConfig CreateProcessConfig(
        UwpApplicationStartParameters uwpStartParameters)
    {
        var processConfig = new ProcessConfig();

        processConfig.Arguments = uwpStartParameters.Arguments;
        processConfig.StartAsChildProcess = uwpStartParameters.StartAsChildProcess;

        return processConfig;
    }

    /// <summary>
    /// Attaches an event handler that resolves and provides the full UWP package name.
    /// 
    /// Check this on <see cref="Watchdog.Starting"/> before configuring anything:
    /// <code>if (this.Watchdog.Config.Process != processConfig) return;</code>
    /// </summary>
    /// <param name="resolveFullPackageName">Is called each time when the app is started.</param>
    /// <param name="logDiagnostic">Is called in case of an exception when the app is started.</param>
    public static void ResolvePackageOnStarting(
        GarmeVan.Watchdog.Watchdog watchdog,
        ProcessConfig processConfig,
        Func<string> resolveFullPackageName,
        Action<string> logDiagnostic = null)
    {
        watchdog.Starting += () =>
        {
            // Ensure in case the watchdog gets re-used
            if (watchdog.Config.Process != processConfig)
                return;

            processConfig.UwpFullPackageName = null;

            try
            {
                var fullPackageName = resolveFullPackageName();
                if (string.IsNullOrEmpty(fullPackageName))
                    throw new InvalidOperationException("Cannot resolve the full package name.");

                processConfig.UwpFullPackageName = fullPackageName;
            }
            catch (Exception e)
            {
                try
                {
                    logDiagnostic?.Invoke(string.Format(
                        "Exception(0x{0:X08}) while trying to resolve the package full name: {1}",
                        e.HResult,
                        e.GetType().Name));
                }
                catch (Exception)
                {
                    // ignore diagnostic failures
                }

                throw;
            }
        };
    }
}
