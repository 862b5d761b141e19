using System;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Content;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.SiteRemote;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using LogLevel = GarmeVan.Common.Contracts.Logger.LogLevel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Service-Bootstrapper class, used in JSON-RPC communication
/// </summary>
// ReSharper disable once ClassNeverInstantiated.Global
internal sealed class BootstrapService : IBootstrapService
{
    private readonly IBlackboardService blackboardService;
    private readonly IConfigurationProvider ConfigurationProvider;
    private readonly ILogger logger;
    private readonly IScreensaverService screenSaverService;
    private readonly IGarmeVanContentService garmeVanContentService;
    private EventHandler pingReceived;

    /// <summary>
    /// The remote interface state
    /// </summary>
    private ContentServiceState state;

    private EventHandler stateChanged;

    public BootstrapService(
        IScreensaverService screenSaver,
        IGarmeVanContentService garmeVan,
        IBlackboardService blackboard,
        IConfigurationProvider configurationProvider,
        ILogger logger)
    {
        this.State = new ContentServiceState
        {
            InstanceId = Guid.NewGuid()
        };

        this.screenSaverService = screenSaver;
        this.garmeVanContentService = garmeVan;
        this.blackboardService = blackboard;
        this.ConfigurationProvider = configurationProvider;
        this.logger = logger;
    }

    /// <summary>
    /// Allows for remote-triggered screensaver-features of the API
    /// </summary>
    public IScreensaverService ScreenSaver => this.screenSaverService;

    /// <summary>
    /// Allows for remote-triggered GarmeVan-specific features of the API
    /// </summary>
    public IGarmeVanContentService GarmeVan => this.garmeVanContentService;

    /// <summary>
    /// Gets the state of the interface
    /// </summary>
    public ContentServiceState State { get => this.state; private set => this.state = value; }

    /// <summary>
    /// Indicates that the service received a pong
    /// </summary>
    public event EventHandler PongReceived
    {
        add
        {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
                handler = pingReceived;
                newHandler = (EventHandler)Delegate.Combine(handler, value);
            } while (System.Threading.Interlocked.CompareExchange(ref pingReceived, newHandler, handler) != handler);
        }
        remove
        {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
                handler = pingReceived;
                newHandler = (EventHandler)Delegate.Remove(handler, value);
            } while (System.Threading.Interlocked.CompareExchange(ref pingReceived, newHandler, handler) != handler);
        }
    }

    /// <summary>
    /// Indicates that the state of the current session has been changed
    /// </summary>
    public event EventHandler StateChanged
    {
        add
        {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
                handler = stateChanged;
                newHandler = (EventHandler)Delegate.Combine(handler, value);
            } while (System.Threading.Interlocked.CompareExchange(ref stateChanged, newHandler, handler) != handler);
        }
        remove
        {
            EventHandler handler;
            EventHandler newHandler;
            do
            {
                handler = stateChanged;
                newHandler = (EventHandler)Delegate.Remove(handler, value);
            } while (System.Threading.Interlocked.CompareExchange(ref stateChanged, newHandler, handler) != handler);
        }
    }

    /// <summary>
    /// Creates a new state
    /// </summary>
    public void Reset()
    {
        State = new ContentServiceState { InstanceId = Guid.NewGuid() };
        this.stateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Sends a pong to the service to indicate that it is still alive
    /// </summary>
    public void Pong()
    {
        this.pingReceived?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Trigger that indicates that everything is ready and the UI can be displayed
    /// </summary>
    /// <param name="options">The options passed with the trigger</param>
    public void TriggerReady(object options)
    {
        this.State.IsReady = true;
        this.State.Options = options;
        this.stateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Triggers the GarmeVan restart flag.
    /// </summary>
    public void GarmeVanRestart()
    {
        this.State.IsUpdatePending = true;
        this.stateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Triggers the update pending flag
    /// </summary>
    public void TriggerUpdatePending()
    {
        this.State.IsUpdatePending = true;
        this.stateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Sets the startpage.
    /// </summary>
    /// <param name="startpage">The startpage.</param>
    public void SetStartpage(string startpage)
    {
        this.State.Startpage = startpage;
        this.stateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Gets the value of the first blackboard entry.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>the value of the first blackboard entry</returns>
    public object GetAllBlackboardEntries(string name)
    {
        return this.blackboardService.GetAll(name).Select(i => i.Value).FirstOrDefault();
    }

    /// <summary>
    /// Logs the specified log level.
    /// </summary>
    /// <param name="logLevel">The log level.</param>
    /// <param name="message">The message.</param>
    /// <param name="type">The type.</param>
    /// <param name="source">The source.</param>
    public void Log(LogLevel logLevel, string message, LogType type, string source)
    {
        this.logger.Log(logLevel, source, message, type);
    }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    public IConfiguration GetConfiguration()
    {
        return this.ConfigurationProvider.Configuration;
    }
}
