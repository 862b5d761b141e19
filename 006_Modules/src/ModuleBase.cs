using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Threading.Tasks;

/// <summary>
/// Base class for screen reader services.
/// </summary>
internal abstract class ModuleBase : IDisposable
{
    protected readonly ILocalization localization;
    protected readonly IEnvironment environment;
    protected readonly ILogger logger;
    private readonly object _lock = new object();

    /// <summary>
    /// Type of screen reader this service implements.
    /// </summary>
    protected abstract ScreenReaderType GetScreenReaderType();

    /// <summary>
    /// Constructor.
    /// </summary>
    protected ModuleBase(ILocalization localization, IEnvironment environment, ILogger logger)
    {
        this.localization = localization;
        this.environment = environment;
        this.logger = logger;
        this.localization.LanguageChanged += OnLanguageChanged;
    }

    /// <inheritdoc/>
    public virtual void Dispose()
    {
        localization.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Starts the service.
    /// </summary>
    protected abstract Task StartCoreAsync();

    /// <summary>
    /// Stops the service.
    /// </summary>
    protected abstract Task StopServiceAsync();

    /// <summary>
    /// Handles a change of the current language.
    /// </summary>
    protected abstract void OnLanguageChanged(string language);

    /// <summary>
    /// Starts the service-implementation. 
    /// </summary>
    public async Task StartAsync()
    {
        logger.Info(string.Format(Translations.Service_Start, GetScreenReaderType()));
        await StartCoreAsync();
        OnLanguageChanged(localization.CurrentLanguage);
    }

    /// <summary>
    /// Stops the currently running service.
    /// </summary>
    public Task StopAsync()
    {
        logger.Info(string.Format(Translations.Service_Stop, GetScreenReaderType()));
        return StopServiceAsync();
    }
}
