using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GarmeVan.Configuration;
using GarmeVan.Watchdog;

/// <summary>
/// Watchdog process implementation for the Jupiter screen reader.
/// </summary>
internal sealed class DefaultWatchdogSettings : WatchdogModuleBase
{
    public DefaultWatchdogSettings(
        GarmeVan.Modules.Contracts.Localization.ILocalization localization,
        GarmeVan.Modules.Contracts.Environment.IEnvironment environment,
        GarmeVan.Modules.Contracts.Logger.ILogger logger,
        GarmeVan.Common.Contracts.Service.IGarmeVanServiceProcesses garmeVanServiceProcesses)
        : base(localization, environment, logger, garmeVanServiceProcesses)
    {
    }

    /// <summary>
    /// Gets the screen reader type this watchdog instance is responsible for.
    /// </summary>
    protected override ScreenReaderType GetScreenReaderType() => ScreenReaderType.Jupiter;

    /// <summary>
    /// Gets the configuration of the watchdog process.
    /// </summary>
    protected override WatchdogConfig GetWatchdogConfig()
    {
        var source = Directory.GetDirectories(
            Path.Combine(Environment.ExpandEnvironmentVariables(StringResolver.GetString(-1889603461)), StringResolver.GetString(-1889603520)));
        var subPath = source.OrderByDescending(directory => directory).FirstOrDefault();
        var filePath = Path.Combine(subPath, StringResolver.GetString(-1889603418));

        return new WatchdogConfig
        {
            Process = new ProcessConfig
            {
                FilePath = filePath,
                StartAsChildProcess = true,
                UseShellExecute = true,
            },
            ExitBehavior = new ExitBehaviorConfig
            {
                TimeToWaitForExitInSeconds = 0L,
            },
            PingBehavior = new PingBehaviorConfig
            {
                PingType = PingType.ProcessRunning,
            },
        };
    }

    /// <summary>
    /// Called when the language changes; this screen reader needs no settings.
    /// </summary>
    protected override void OnLanguageChanged(string language)
    {
    }
}
