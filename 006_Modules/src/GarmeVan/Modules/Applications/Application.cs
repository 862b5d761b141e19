using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Watchdog;
using DryIoc;
using JsonRPC;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Service;


namespace GarmeVan.Modules.Applications;


/// <summary>
/// Represents an application maintained by <see cref="Applications"/>.
/// This class is owned by the supervisor. Use its Dispose to get rid of applications.
/// </summary>
/// <seealso cref="GarmeVan.Modules.Contracts.Applications.IApplication" />
public partial class Application : RPCLifeTimeAwareInstance, IApplication
{
    /// <summary>
    /// The container
    /// </summary>
    private readonly Container container;

    /// <summary>
    /// The process
    /// </summary>
    private readonly ApplicationProcessMonitor process;

    /// <summary>
    /// The restriction
    /// </summary>
    private WindowAreaRestrictionRule? restriction;

    /// <summary>
    /// The windows
    /// </summary>
    private IWindows? windows;

    /// <summary>
    /// Occurs when the app exits.
    /// </summary>
    public event ApplicationExitedEventHandler? Exited;

    /// <summary>
    /// Occurs when the app should exit.
    /// </summary>
    public event ApplicationShouldExitEventHandler? ShouldExit;

    /// <summary>
    /// Occurs when the app started.
    /// </summary>
    public event ApplicationStartedEventHandler? Started;

    /// <summary>
    /// The informative name
    /// </summary>
    private string? _informativeName;

    /// <summary>
    /// The sync lock
    /// </summary>
    private readonly object syncLock = new object();

    /// <summary>
    /// Gets the process identifier of this app.
    /// Returns zero if the app is not started (<see cref="IsRunning" />).
    /// </summary>
    /// <value>The process identifier.</value>
    public uint ProcessId
    {
        get { return process.ProcessId; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Application" /> is running.
    /// </summary>
    /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
    public bool IsRunning
    {
        get
        {
            return process.State == StartStopStates.Started;
        }
    }

    /// <summary>
    /// Gets the name of the application as defined in the configuration.
    /// </summary>
    /// <value>The application's name.</value>
    public string Name
    {
        get { return Config.Name; }
    }

    /// <summary>
    /// Gets the informative name of the application, for example by using
    /// the file name instead of the full path (which is what the actual name would be).
    /// </summary>
    /// <value>The informative name</value>
    public string InformativeName
    {
        get { return _informativeName; }
        private set
        {
            _informativeName = value;
        }
    }

    /// <summary>
    /// Gets the session of the application.
    /// </summary>
    /// <value>The session.</value>
    public ISession Session { get; }

    /// <summary>
    /// Gets the configuration of the application.
    /// </summary>
    /// <value>The configuration.</value>
    public ApplicationConfig Config { get; }

    /// <summary>
    /// Gets the application's configuration used before IApplications.CreateApplication was called the first time and it applied default values from the parent UI's <see cref="ApplicationConfig.DefaultValues"/>.
    /// And other environmental changes as <see cref="UiConfig.PatchForLegacyMode"/>.
    /// Note, that the <see cref="StartParameters.Uwp"/>-section might differ when that app depends on another UWP package. CreationConfig.StartParameters.Uwp will always show the last called UWP to be mentioned in the config.
    /// use StartParameters.Uwp.DependencyInjection to see which UWP packages are included.
    /// </summary>
    /// <value>The creation configuration.</value>
    public ApplicationConfig CreationConfig { get; }
    public IWindow[] Windows
    {
        get
        {
            lock (syncLock)
            {
                if (!IsRunning)
                {
                    return Array.Empty<IWindow>();
                }
            }

            return GetCurrentWindows();
        }
    }

    /// <summary>
    /// An asynchronous version of the <see cref="Windows"/> property which retrieves the application windows.
    /// </summary>
    /// <returns></returns>
    public Task<IWindow[]> GetWindowsAsync()
    {
        return Task.Run(() => Windows);
    }

    /// <summary>
    /// An asynchronous version of the <see cref="IApplication.MainWindow"/> property which retrieves the application main window.
    /// </summary>
    /// <returns></returns>
    public Task<IWindow?> GetMainWindowAsync()
    {
        return Task.Run(() => MainWindow);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Application" /> class. Use <see cref="Applications.CreateApplication(ApplicationConfig)"/> to create an instance.
    /// </summary>
    /// <param name="applicationConfig">The application configuration.</param>
    /// <param name="creationConfig">The application's configuration used before IApplications.CreateApplication was called the first time and it applied default values from the parent UI's <see cref="ApplicationConfig.DefaultValues"/>.
    /// And other environmental changes as <see cref="UiConfig.PatchForLegacyMode"/>.</param>
    /// <param name="session">The session.</param>
    /// <param name="windowAreaRestrictor">The restrictor.</param>
    /// <param name="logger"></param>
    /// <param name="applications">The applications repository.</param>
    /// <param name="serviceProcesses">The service for monitoring processes.</param>
    /// <param name="container">The <see cref="Container"/> used by the app to resolve Contracts.</param>
    public Application(ApplicationConfig applicationConfig, ApplicationConfig creationConfig, ISession session, IWindowAreaRestrictor windowAreaRestrictor, ILogger logger, IApplications applications, IGarmeVanServiceProcesses serviceProcesses, Container container)
    {
        this.container = container;
        Config = applicationConfig;
        CreationConfig = creationConfig;
        Session = session;

        UpdateInformativeName();

        this.process = new ApplicationProcessMonitor(applications, this, windowAreaRestrictor, logger, serviceProcesses);
        this.process.Exited += (a, e, i) => Exited?.Invoke(this, e, i);
        this.process.Started += OnProcessStarted;

        sessionCleanupHandler = this.Session.CreateCleanupHandler( "ApplicationDispose-" + Name, -2 );
        sessionCleanupHandler.NeedsCleanup += SessionCleanupHandler_NeedsCleanup;
    }

    /// <summary>
    /// Handles the event that the process was started.
    /// </summary>
    /// <param name="a">The sender.</param>
    private void OnProcessStarted(IApplication a, bool e, uint i)
    {
        Started?.Invoke(this, e, i);
    }

    /// <summary>
    /// Updates the information name of the app to represent the application element/package in the most fine-grained way.
    /// </summary>
    private void UpdateInformativeName()
    {
        if (Config.StartParameters.NodeJs is not null)
        {
            InformativeName = MakeApplicationPathRelative(Config.StartParameters.NodeJs.StartScript);
        }
        else if (Config.StartParameters.Html is not null)
        {
            InformativeName = MakeApplicationPathRelative(Config.StartParameters.Html.StartPage);
        }
        else if (Config.StartParameters.Uwp is not null)
        {
            InformativeName = Config.StartParameters.Uwp.PackageName.Name;
        }
        else if (Config.StartParameters.Executable is not null)
        {
            InformativeName = MakeApplicationPathRelative(Config.StartParameters.Executable.FilePath);
        }
        else if (Config.StartParameters.Electron is not null)
        {
            InformativeName = MakeApplicationPathRelative(Config.StartParameters.Electron.StartScript);
        }
    }

    private string MakeApplicationPathRelative(string path)
    {
        // Remove local path to GarmeVan
        try
        {
            var p = Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            path = p;
        }
        catch { }
        path = Regex.Replace(path, Regex.Escape(Directory.GetCurrentDirectory() + @"\"), string.Empty, RegexOptions.IgnoreCase);
        return path;
    }

    internal WindowAreaRestrictionRule? GetWindowAreaRestriction()
    {
        if (Config.InitialPositionRule == null)
        {
            return null;
        }

        lock (syncLock)
        {
            if (restriction is not null)
            {
                return restriction;
            }

            this.restriction = JObject.FromObject(Config.InitialPositionRule).ToObject<WindowAreaRestrictionRule>();
            this.restriction.Filter.Application = Name;
            return this.restriction;
        }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public override void Dispose()
    {
        this.Exit();
        this.process.Dispose();
        this.sessionCleanupHandler?.Remove();
        base.Dispose();
    }

    /// <summary>
    /// Gets the window by process identifier.
    /// </summary>
    /// <param name="processId">The process identifier.</param>
    /// <returns></returns>
    private IWindow? GetWindowByProcessId(int processId)
    {
        if (processId == 0)
        {
            return null;
        }

        try
        {
            using var p = Process.GetProcessById(processId);
            var mainWindowHandle = p.MainWindowHandle;
            if (mainWindowHandle == IntPtr.Zero)
            {
                return null;
            }

            windows ??= this.container.Resolve<IWindows>();
            return windows?.FindByHandle(mainWindowHandle.ToInt64());
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the current windows for this application.
    /// </summary>
    /// <returns></returns>
    private IWindow[] GetCurrentWindows()
    {
        this.windows ??= this.container.Resolve<IWindows>();
        var windows = this.windows.FindByFilter(new WindowFilter { Application = Name });
        return windows.Where(a => a.IsChild == false).ToArray();
    }

    private readonly ISessionCleanupHandler? sessionCleanupHandler;
    private async void SessionCleanupHandler_NeedsCleanup(ISessionCleanupHandler obj)
    {
        try
        {
            await ExitAsync();
        }
        finally
        {
            sessionCleanupHandler?.Finish();
        }
    }

    /// <summary>
    /// Starts the application.
    /// </summary>
    public void Start()
    {
        Task.Run(StartAsync).Wait();
    }

    /// <summary>
    /// Starts the application asynchronously.
    /// </summary>
    /// <returns></returns>
    public Task StartAsync()
    {
        lock (syncLock)
        {
            return process.Start();
        }
    }

    /// <summary>
    /// Terminates the application.
    /// </summary>
    public void Exit()
    {
        Task.Run(ExitAsync).Wait();
    }

    /// <summary>
    /// Terminates the application asynchronously.
    /// </summary>
    /// <returns></returns>
    public Task ExitAsync()
    {
        ShouldExit?.Invoke(this);
        lock (syncLock)
        {
            return process.Stop();
        }
    }

    /// <summary>
    /// Gets the process relationship to this application.
    /// </summary>
    /// <param name="processId">The process identifier.</param>
    /// <returns></returns>
    public WatchdogProcessRelationship GetProcessRelationship(uint processId)
    {
        return process.GetProcessRelationship(processId);
    }

    /// <summary>
    /// Gets the window from an array of processes
    /// </summary>
    /// <param name="processes">Array of processes to check for window</param>
    /// <returns></returns>
    private IWindow? GetWindow(Process[] processes)
    {
        foreach (var p in processes)
        {
            try
            {
                var w = GetWindowByProcessId(p.Id);
                if (w is not null)
                {
                    return w;
                }
            }
            catch
            {
            }
        }

        return null;
    }
}
