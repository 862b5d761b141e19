/*
 * Adds a watchdog to the module lifecycle through a WatchdogController that is created on first
 * start from the subclass's WatchdogConfig. Starting builds and starts the controller, while
 * stopping and disposing act only if it already exists. A lock serializes all three calls.
 */
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using System.Threading.Tasks;

/// <summary>
/// Base class for screen reader services with watchdog.
/// </summary>
internal abstract class WatchdogModuleBase : ModuleBase
{
    private readonly IGarmeVanServiceProcesses _serviceProcesses;
    private readonly object _lock = new object();
    private WatchdogController _watchdog;

    /// <inheritdoc/>
    protected WatchdogModuleBase(ILocalization localization, IEnvironment environment, ILogger logger, IGarmeVanServiceProcesses serviceProcesses)
        : base(localization, environment, logger)
    {
        _serviceProcesses = serviceProcesses;
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        lock (_lock)
        {
            // Returning early avoids building a controller only to dispose it.
            if (_watchdog == null)
            {
                return;
            }

            Watchdog.Dispose();
        }
    }

    /// <inheritdoc/>
    protected override Task StartCoreAsync()
    {
        lock (_lock)
        {
            // Reading Watchdog here creates the controller on the first start, and a null task
            // becomes a completed one so callers can always await the result.
            return Watchdog.StartAsync(null) ?? Task.CompletedTask;
        }
    }

    /// <inheritdoc/>
    protected override Task StopServiceAsync()
    {
        lock (_lock)
        {
            if (_watchdog == null)
            {
                return Task.CompletedTask;
            }

            return Watchdog.StopAsync() ?? Task.CompletedTask;
        }
    }

    /// <summary>
    /// Built once on first access and then reused; every use in this class runs inside _lock.
    /// </summary>
    private WatchdogController Watchdog => _watchdog ?? (_watchdog = new WatchdogController(_serviceProcesses, logger, GetWatchdogConfig()));
    protected abstract WatchdogConfig GetWatchdogConfig();
}
