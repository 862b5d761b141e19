/*
 * Keeps a client connected to a server over secure WebSockets and feeds it data from a set of data
 * sources. Start runs WorkingAction on a background task. WorkingAction waits until the
 * registration and monitoring services exist, then builds a connection job host plus heartbeat,
 * command, session event, monitoring and time data sources, subscribes to the connection's events
 * and connects once. Stop cancels that loop and disposes the connection through ResetConnection.
 * Connection callbacks update the failed, connected and synchronization flags, a rejected session
 * event triggers a full Stop and Start, and high priority session events added while the main loop
 * is not running are pushed through a short-lived separate connection.
 */
using System.Net;
using Microsoft;
using Microsoft.VisualStudio.Threading;
using Newtonsoft.Json.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.DataSource;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Net.WebSockets;

/// <summary>
/// The main connection lives in _clientConnection; WorkingAction only creates one while it is null,
/// and ResetConnection is the only place that clears it and detaches this class's handlers from it.
/// </summary>
public class WsClient : IClient, IClientDefaultConnectionManager, IDisposable
{
    /// <summary>
    /// Passed to each OneCommandSyncDataSource built here, both for the main connection and for the
    /// standalone sender connections made by CreateClient.
    /// </summary>
    private static readonly TimeSpan _defaultCommandExecuteTimeout = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Delay handed to the heartbeat source's ForceRefreshIn when a connection is established and
    /// after each successful MachineInfoResult response.
    /// </summary>
    private static readonly TimeSpan _heartbeatTimeout = TimeSpan.FromMinutes(3);
    private readonly IClientRegistration _registration;
    private readonly IClientCommandFactory _clientCommandFactory;
    private readonly ILogger _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IMaintenanceScreenJobController _maintenanceScreenController;
    private readonly IServiceLocator _serviceLocator;
    /// <summary>
    /// Lives as long as the object and is cancelled only in Dispose; its token goes to the sender
    /// connections from OpenSenderAsync and the high priority path, independent of Start and Stop.
    /// </summary>
    private readonly CancellationTokenSource _stopSource = new CancellationTokenSource();
    /// <summary>
    /// Registered with the proxy job creator in the constructor and removed in Dispose;
    /// GetDataSources binds it to the current heartbeat source on every connection attempt.
    /// </summary>
    private readonly ClientJobCreator _executingStateDataSource;
    private readonly SessionEventStorage _sessionEventStorage;
    private readonly ClientStorageBase<IClientCommand> _commandStorage;
    private k_ClientConnection? _clientConnection;
    private readonly IClientJobCreator _clientJobCreator;
    private readonly IProxyClientJobCreator _clientProxyJobCreator;
    private readonly IClientJobManager _clientJobManager;

    /// <summary>
    /// Replaced by each Start; IsRunning is derived from it, and its token cancels WorkingAction's
    /// delays and the main connection's command session.
    /// </summary>
    private CancellationTokenSource? _workingCancellationTokenSource;
    private LicenseDataSource? _heartbeatDataSource;
    private bool _isExecuting;
    private Action<IClient>? _onDisconnect;
    private Action<IClient, IClientRegistration>? _onConnect;
    private EventHandler<NewJobArgs>? _onNewJob;
    private bool _isConnectionToServerFailed = false;
    private bool _isConnectedToServer = false;
    private bool _isSklStateSynchronizationFinished = false;
    /// <summary>
    /// Job names removed from the supported job list that ConfigCommand carries.
    /// </summary>
    private static readonly string[] _smcJobNames = ["MachineConfiguration", "MachineState", "GetStartPage"];

    /// <summary>
    /// Subscribes to new session events here, so execution state is tracked even when no connection
    /// exists, and registers the execution-state job creator with the proxy; nothing connects until
    /// Start is called.
    /// </summary>
    public WsClient(ILoggerFactory loggerFactory, IServiceLocator serviceLocator, IClientRegistration clientRegistration, IProxyClientJobCreator proxyClientJobCreator, IClientJobCreator ak_JobCreator, IClientJobManager ak_JobManager, IMaintenanceScreenJobController maintenanceScreenManager, ClientStorageBase<IClientCommand> commandStorage, SessionEventStorage sessionEventStorage, IClientCommandFactory commandFactory)
    {
        Requires.NotNull(loggerFactory, "loggerFactory");
        Requires.NotNull(serviceLocator, "serviceLocator");
        Requires.NotNull(clientRegistration, "clientRegistration");
        Requires.NotNull(proxyClientJobCreator, "proxyClientJobCreator");
        Requires.NotNull(ak_JobCreator, "ak_JobCreator");
        Requires.NotNull(ak_JobManager, "ak_JobManager");
        Requires.NotNull(commandStorage, "commandStorage");
        Requires.NotNull(sessionEventStorage, "sessionEventStorage");
        Requires.NotNull(commandFactory, "commandFactory");
        Requires.NotNull(maintenanceScreenManager, "maintenanceScreenManager");
        this._clientJobCreator = ak_JobCreator;
        this._clientJobManager = ak_JobManager;
        this._maintenanceScreenController = maintenanceScreenManager;
        this._registration = clientRegistration;
        this._commandStorage = commandStorage;
        this._sessionEventStorage = sessionEventStorage;
        this._sessionEventStorage.ItemAdded += OnSessionEventAdded;
        this._clientCommandFactory = commandFactory;
        this._loggerFactory = loggerFactory;
        this._logger = loggerFactory.Create<WsClient>();
        this._serviceLocator = serviceLocator;
        this._executingStateDataSource = new ClientJobCreator();
        this._clientProxyJobCreator = proxyClientJobCreator;
        this._clientProxyJobCreator.AddJobCreator(this._executingStateDataSource);
    }

    /// <summary>
    /// Raised by the main connection's data source processor after each data source round. A
    /// Forbidden or MethodNotFound RPC error triggers a Restart, and a successful MachineInfoResult
    /// pushes the next heartbeat refresh three minutes out. The heartbeat field is set by
    /// GetDataSources before WorkingAction attaches this handler.
    /// </summary>
    private async Task OnSessionEvent(DataSourceProcessedEventArgs args)
    {
        if (args.Failed && args.Exception is JsonRpcTargetException jsonRpcException)
        {
            //Report it as not being an error.
            //If otherwise there would be tens of unactionable error messages in the logs.
            if (jsonRpcException.JsonRpcErrorCode == ErrorType.Forbidden ||
                jsonRpcException.JsonRpcErrorCode == ErrorType.MethodNotFound)
            {
                this._logger.Info("Server won't accept session events. Error is {err}", jsonRpcException.JsonRpcErrorCode);
                // StartNew over an async delegate yields a Task<Task> and only the outer task is
                // awaited, so this handler returns once Restart has begun rather than after the
                // stop and start finish; Restart's Stop disposes the very connection that raised
                // this event.
                await Task.Factory.StartNew(Restart, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
        }

        if (!args.Failed && args.ResponseData is MachineInfoResult)
        {
            this._heartbeatDataSource!.ForceRefreshIn(_heartbeatTimeout, true);
        }
    }

    /// <summary>
    /// Whatever the reason, the connection ends up marked failed and not connected. An
    /// authentication failure whose message contains the shown phrase also drops the stored
    /// registration data and deletes the session event file.
    /// </summary>
    private Task OnConnectingFailed(ConnectingFailedReason reason, string error)
    {
        if (reason == ConnectingFailedReason.AuthenticationFailed && error.Contains("unknown registration"))
        {
            this._registration.RemoveRegistrationData();
            DeleteSessionEvents();
            this._logger.Error("Removed registration. ASK is no longer registered.");
        }
        else if (reason == ConnectingFailedReason.DeleteSessionEvents)
        {
            // Forces an immediate heartbeat refresh before the stored session events file is
            // removed.
            ResetHeartbeat();
            DeleteSessionEvents();
            this._logger.Info("Server requested to delete all session events. Reason is {reason}", reason);
        }
        else
        {
            this._logger.Info("Client disconnected, reason is: {reason}", reason);
        }

        SetConnectToServerFailedFlag(true);
        SetConnectedToServerFlag(false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clears the failed flag, marks the connection as up, schedules the next heartbeat refresh
    /// three minutes out, then notifies Connected subscribers synchronously on the thread that
    /// raised Connected.
    /// </summary>
    private void OnConnect()
    {
        SetConnectToServerFailedFlag(false);
        SetConnectedToServerFlag(true);
        _heartbeatDataSource?.ForceRefreshIn(_heartbeatTimeout, true);
        _onConnect?.Invoke(this, this._registration);
    }

    private void ResetHeartbeat()
    {
        this._heartbeatDataSource?.ForceRefresh();
    }

    /// <summary>
    /// The path is the same one CreateLicenseDataSource hands to the license source. Only
    /// IOException is caught and logged at trace level; any other exception from File.Exists or
    /// File.Delete propagates to the caller.
    /// </summary>
    private void DeleteSessionEvents()
    {
        string filepath = GetSessionEventStorageFilepath();
        try
        {
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
        }
        catch (IOException ex)
        {
            this._logger.Trace(ex, "Cannot delete session event storage at {path}: {exception}", filepath, ex.Message);
        }
    }

    /// <summary>
    /// Each half is caught separately so a failing Stop still lets Start run; neither failure
    /// reaches the caller, only the log.
    /// </summary>
    private async Task Restart()
    {
        try
        {
            await Stop();
        }
        catch (Exception ex)
        {
            this._logger.Warn(ex, "Client stop failed.{Message}", ex.Message);
        }

        try
        {
            await Start();
        }
        catch (Exception ex)
        {
            this._logger.Warn(ex, "Client start failed.{Message}", ex.Message);
        }
    }

    /// <summary>
    /// Passed to ConnectionJobHost as a callback; true between an ExecutionStart session event and
    /// the next ExecutionStop, as tracked by SetExecutingState.
    /// </summary>
    private bool IsControlCenterReadyForNotification()
    {
        return _isExecuting;
    }

    /// <summary>
    /// Reads the delegate, builds a combined copy and swaps it in only if the field still holds
    /// what was read; if another thread changed it meanwhile, the loop retries with the new value,
    /// so concurrent subscriptions are not lost without a lock. The other accessors below follow
    /// the same pattern.
    /// </summary>
    public event Action<IClient> Disconnected
    {
        add
        {
            Action<IClient>? current = this._onDisconnect;
            Action<IClient> previous;
            do
            {
                previous = current;
                Action<IClient> updated = (Action<IClient>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this._onDisconnect, updated, previous);
            }
            while (current != previous);
        }
        // Delegate.Remove drops the last matching occurrence of the handler; removing one that was
        // never added leaves the value unchanged and the exchange succeeds on the first pass.
        remove
        {
            Action<IClient>? current = this._onDisconnect;
            Action<IClient> previous;
            do
            {
                previous = current;
                Action<IClient> updated = (Action<IClient>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this._onDisconnect, updated, previous);
            }
            while (current != previous);
        }
    }

    public event Action<IClient, IClientRegistration> Connected
    {
        add
        {
            Action<IClient, IClientRegistration>? current = this._onConnect;
            Action<IClient, IClientRegistration> previous;
            do
            {
                previous = current;
                Action<IClient, IClientRegistration> updated = (Action<IClient, IClientRegistration>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this._onConnect, updated, previous);
            }
            while (current != previous);
        }
        remove
        {
            Action<IClient, IClientRegistration>? current = this._onConnect;
            Action<IClient, IClientRegistration> previous;
            do
            {
                previous = current;
                Action<IClient, IClientRegistration> updated = (Action<IClient, IClientRegistration>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this._onConnect, updated, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Raised by ReportNewJob when the job host's client job handler reports a started job.
    /// </summary>
    public event EventHandler<NewJobArgs> NewJobReceived
    {
        add
        {
            EventHandler<NewJobArgs>? current = this._onNewJob;
            EventHandler<NewJobArgs> previous;
            do
            {
                previous = current;
                EventHandler<NewJobArgs> updated = (EventHandler<NewJobArgs>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this._onNewJob, updated, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler<NewJobArgs>? current = this._onNewJob;
            EventHandler<NewJobArgs> previous;
            do
            {
                previous = current;
                EventHandler<NewJobArgs> updated = (EventHandler<NewJobArgs>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this._onNewJob, updated, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Set true by OnConnectingFailed and false by OnConnect; Stop and ResetConnection do not reset
    /// it.
    /// </summary>
    public bool IsConnectionToServerFailed => this._isConnectionToServerFailed;

    private void SetConnectToServerFailedFlag(bool isFailed)
    {
        this._isConnectionToServerFailed = isFailed;
    }

    public bool IsConnectedToServer => this._isConnectedToServer;

    private void SetConnectedToServerFlag(bool isConnected)
    {
        this._isConnectedToServer = isConnected;
    }

    /// <summary>
    /// Only ever set true, in OnLicenseUpdated; after the first license update it stays true for
    /// the life of this object.
    /// </summary>
    public bool IsSklStateSynchronizationFinished => this._isSklStateSynchronizationFinished;

    private void SetSklStateSynchronizationFlag(bool isFinished)
    {
        this._isSklStateSynchronizationFinished = isFinished;
    }

    /// <summary>
    /// Opens a standalone sender connection, separate from the main one and without extra data
    /// sources. The returned connection has been through StartAsync and is not stored on this
    /// object, so disposing it is left to the caller.
    /// </summary>
    internal async Task<IClientCommandSender> OpenSenderAsync(IServerConnectionData connectionData, ICredentials credentials)
    {
        Requires.NotNull(connectionData, "connectionData");
        Requires.NotNullOrEmpty(connectionData.HostOrIpAddress, "server.HostOrIpAddress");
        return await this.CreateClient(connectionData, credentials, this._stopSource.Token);
    }

    /// <summary>
    /// Builds a ClientSession for the server, a command session with the three-minute timeout bound
    /// to the given token, and a connection carrying the given data sources, then starts it. If
    /// StartAsync throws, the connection is disposed before the exception is rethrown, so callers
    /// get either a started connection or an exception.
    /// </summary>
    private async Task<IClientCommandSender> CreateClient(IServerConnectionData connectionData, ICredentials credentials, CancellationToken token, params IDataSource<ClientCommandData, ClientCommandResult>[] dataSources)
    {
        var websocketConnectionData = CreateSession(connectionData, credentials);
        var session = new OneCommandSyncDataSource(this._loggerFactory, _defaultCommandExecuteTimeout, token);
        var clientConnection = new k_ClientConnection(this.
            _loggerFactory, session, websocketConnectionData, this._clientCommandFactory, dataSources);
        try
        {
            await clientConnection.StartAsync();
            return clientConnection;
        }
        catch (Exception)
        {
            await clientConnection.DisposeAsync();
            throw;
        }
    }

    private ConnectionJobHost CreateConnectionJobHost(IServerConnectionData connectionData, ICredentials credentials)
    {
        Requires.NotNull(connectionData, "connectionData");
        Requires.NotNull(credentials, "credentials");
        ILoggerFactory loggerFactory = _serviceLocator.FindThrow<ILoggerFactory>();
        var server = new Uri($"wss://{connectionData.HostOrIpAddress}:{connectionData.Port}/codeservices");
        var jobHost = new ConnectionJobHost(loggerFactory, server, this._registration.ValidateServerCertificate, credentials, _maintenanceScreenController, this.IsControlCenterReadyForNotification, new ClientJobSecurityContext(loggerFactory, _clientJobCreator, this._clientJobManager));
        jobHost.Initialize();
        return jobHost;
    }

    /// <summary>
    /// Certificate validation here comes from the passed connection data rather than from the
    /// registration.
    /// </summary>
    private ClientSession CreateSession(IServerConnectionData connectionData, ICredentials credentials)
    {
        Requires.NotNull(connectionData, "connectionData");
        Requires.NotNull(credentials, "credentials");
        var server = new Uri($"wss://{connectionData.HostOrIpAddress}:{connectionData.Port}/codeservices");
        ILoggerFactory loggerFactory = this._serviceLocator.FindThrow<ILoggerFactory>();

        var clientSession = new ClientSession(loggerFactory, server, connectionData.ValidateServerCertificate, credentials, new ClientJobSecurityContext(loggerFactory, _clientJobCreator, this._clientJobManager));
        clientSession.Initialize();
        return clientSession;
    }

    /// <summary>
    /// Called on each main connection attempt and replaces the heartbeat source, so
    /// OnLicenseUpdated and the heartbeat calls work on the latest one. The list order is
    /// heartbeat, stored commands, session events, then the optional blackboard, log, performance
    /// and statistics sources, and last the system time source.
    /// </summary>
    private async Task<IDataSource<ClientCommandData, ClientCommandResult>[]> GetDataSources()
    {
        this._heartbeatDataSource = CreateLicenseDataSource();
        this._executingStateDataSource.SetJobContext(this._heartbeatDataSource);
        var list = new List<IDataSource<ClientCommandData, ClientCommandResult>>();
        list.Add(this._heartbeatDataSource);
        list.Add(new ClientCommandDataSource(this._loggerFactory, this._commandStorage));
        list.Add(CreateSessionEventsDataSource());

        // ConfigCommand, PerformanceCountersCommand and StatisticsDefinitionsCommand are each
        // queued only if no command of that name is already in storage, so repeated connection
        // attempts do not stack duplicates. WorkingAction reaches this point only after
        // TryFindMonitoringServices found the services resolved with FindThrow below.
        var supportedJobs = this._clientJobCreator.SupportedJobs.Except(_smcJobNames).ToArray();
        if (!this._commandStorage.Any(x => x.Name == ConfigCommand.avg))
        {
            await this._commandStorage.Enqueue(new ConfigCommand(supportedJobs));
        }

        if (!this._commandStorage.Any(x => x.Name == PerformanceCountersCommand.PerformanceCommandName))
        {
            await this._commandStorage.Enqueue(new PerformanceCountersCommand(_serviceLocator.FindThrow<IPerformanceMonitor>(), _serviceLocator.FindThrow<IAppTracker>()));
        }

        if (!this._commandStorage.Any(x => x.Name == StatisticsDefinitionsCommand.avl))
        {
            await this._commandStorage.Enqueue(new StatisticsDefinitionsCommand(_serviceLocator.FindThrow<IStatisticsManager>()));
        }

        // The log source needs a blackboard-based filter, so it is added only when both a
        // blackboard manager and a log manager are registered.
        if (_serviceLocator.TryFind<IBlackboardManager>(out var blackboardManager))
        {
            list.Add(new BlackboardDataSource(this._loggerFactory, blackboardManager));
            if (_serviceLocator.TryFind<ILogManager>(out var logManager))
            {
                list.Add(new LogMessageDataSource(this._loggerFactory, logManager, new LogFilterProvider(blackboardManager, NewtonsoftJsonTextSerializer.CreateDefault(false))));
            }
        }

        if (_serviceLocator.TryFind<IPerformanceMonitor>(out var performanceMonitor))
        {
            list.Add(new WebSocketCommandDataSource(this._loggerFactory, performanceMonitor));
        }

        if (_serviceLocator.TryFind<IStatisticsManager>(out var statisticsManager))
        {
            list.Add(new StatisticsDataSource(this._loggerFactory, statisticsManager));
        }

        list.Add(new SystemTimeSource(this._loggerFactory, _serviceLocator.FindThrow<IOsHelper>()));
        return list.ToArray();
    }

    /// <summary>
    /// The license source gets the same file path as DeleteSessionEvents and reads its key bytes
    /// lazily through GetServerPublicKeyData, which returns the registration's SPuk on each call.
    /// </summary>
    private LicenseDataSource CreateLicenseDataSource()
    {
        string filepath = GetSessionEventStorageFilepath();
        var dataSource = new LicenseDataSource(this._loggerFactory, _serviceLocator.FindThrow<GarmeVan.Remote.Client.ILocalSettings>(), filepath, new Func<byte[]>(GetServerPublicKeyData));
        dataSource.Updated += OnLicenseUpdated;
        return dataSource;
    }

    private void OnLicenseUpdated(LicenseDataSource.LicenseUpdateEventArgs args)
    {
        SetSklStateSynchronizationFlag(true);
    }

    /// <summary>
    /// Resolves the product config directory from the service locator on each call and appends
    /// SessionEventStorage.dat.
    /// </summary>
    private string GetSessionEventStorageFilepath()
    {
        return Path.Combine(_serviceLocator.FindThrow<IProductEnvironmentDescription>().ProductConfigDirectory, "SessionEventStorage.dat");
    }

    /// <summary>
    /// Needs the working cancellation source that Start creates. Data sources are built before the
    /// job started handler is attached, and unlike CreateClient this does not call StartAsync;
    /// WorkingAction subscribes to the connection's events before connecting it.
    /// </summary>
    private async Task<k_ClientConnection> CreateClientConnection(IServerConnectionData connectionData, ICredentials credentials)
    {
        var jobHost = CreateConnectionJobHost(connectionData, credentials);
        foreach (var handler in GetHandlers())
        {
            jobHost.GetJsonRpcTarget().Add(handler.Key, handler.Value);
        }

        var session = new OneCommandSyncDataSource(this._loggerFactory, _defaultCommandExecuteTimeout, this._workingCancellationTokenSource!.Token);
        var dataSources = await GetDataSources();
        jobHost.GetClientJobHandler().AddJobStartedHandler(ReportNewJob);
        return new k_ClientConnection(this._loggerFactory, session, jobHost, this._clientCommandFactory, dataSources);
    }

    /// <summary>
    /// Reflects only the cancellation source: it stays true after WorkingAction ends by itself, on
    /// connecting or on finding no registration, until Stop cancels the source.
    /// </summary>
    public bool IsRunning => this._workingCancellationTokenSource is not null && !this._workingCancellationTokenSource.IsCancellationRequested;

    /// <summary>
    /// Does nothing when already running. The returned task comes from StartNew over an async
    /// lambda, so it completes when WorkingAction reaches its first await, not when the connection
    /// is up.
    /// </summary>
    public Task Start()
    {
        if (IsRunning)
            return Task.CompletedTask;

        this._workingCancellationTokenSource.SafeDispose();
        this._workingCancellationTokenSource = new CancellationTokenSource();
        return Task.Factory
            .StartNew(
                () => WorkingAction(this._workingCancellationTokenSource.Token),
                this._workingCancellationTokenSource.Token,
                TaskCreationOptions.None,
                TaskScheduler.Default);
    }

    /// <summary>
    /// Backoff example: while a connection still exists or a monitoring service is missing, the
    /// waits go 100, 200, 400, 800, 1600, 3200, then stay at 5000 ms. After a failed attempt the
    /// delay becomes 300000 ms, five minutes, and a later doubling is capped back to 5000. The loop
    /// ends after one successful ConnectAsync, on cancellation, or once the registration is
    /// missing.
    /// </summary>
    private async Task WorkingAction(CancellationToken token)
    {
        int delay = 100;
        string serverDescription = (this._registration.IsRegistered ? $"{this._registration.HostOrIpAddress}:{this._registration.Port} ({this._registration.MachineGuid})" : "unregistered");
        this._logger.Info("Connecting to ControlCenter at {server}", serverDescription);
        while (!token.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(delay, token);
                if (!this._registration.IsRegistered)
                {
                    this._logger.Debug("We are not yet registered. Waiting until then.");
                    break;
                }

                if (this._clientConnection != null || !TryFindMonitoringServices())
                {
                    delay = Math.Min(5000, delay * 2);
                    continue;
                }

                // MachineGuid is read with .Value only after the IsRegistered check above.
                var networkCredential = Dralevio.Framework.Net.CredentialsHelper.CreateMachineNetworkCredentials(this._registration.MachineGuid.Value, this._registration.RegistrationToken);
                this._clientConnection = await CreateClientConnection(this._registration, networkCredential);
                // The three handlers are attached before ConnectAsync so the first connect or
                // failure reaches them; ResetConnection detaches the same three.
                this._clientConnection.GetSession().GetWebSocketClient().ConnectingFailedAsync += OnConnectingFailed;
                this._clientConnection.GetSession().GetWebSocketClient().Connected += OnConnect;
                this._clientConnection.GetSession().GetDataSourceProcessor().DataSourceProcessedAsync += OnSessionEvent;
                await this._clientConnection.ConnectAsync();
                this._logger.Info("Client is connected. Ready to communicate.");
                break;
            }
            catch (TaskCanceledException)
            {
                // Cancellation of the delay by Stop ends the loop without resetting here; Stop
                // calls ResetConnection itself after cancelling.
                break;
            }
            catch (Exception ex)
            {
                this._logger.Warn(ex, "Attempt to connect failed. Will retry after some time. Exception: \"{Message}\"", ex.Message);
                // Five minutes before the next attempt; ResetConnection disposes any connection
                // built so far and notifies disconnect listeners.
                delay = 300000;
                await ResetConnection();
            }
        }

        this._logger.Info("Stopping WorkingAction.");
    }

    /// <summary>
    /// Cancels WorkingAction first, then tears down the connection; when IsRunning is false it does
    /// nothing.
    /// </summary>
    public async Task Stop()
    {
        if (IsRunning)
        {
            await this._workingCancellationTokenSource!.CancelAsync();
            await ResetConnection();
        }
    }

    /// <summary>
    /// Blocks on Stop, then cancels the long-lived stop source whose token the sender connections
    /// hold, and undoes the constructor's event subscription and job creator registration.
    /// </summary>
    public void Dispose()
    {
        Stop().Wait();
        this._workingCancellationTokenSource?.Dispose();
        this._workingCancellationTokenSource = null;
        this._stopSource.Cancel();
        this._stopSource.Dispose();
        this._sessionEventStorage.ItemAdded -= OnSessionEventAdded;
        this._clientProxyJobCreator.RemoveJobCreator(this._executingStateDataSource);
        GC.SuppressFinalize(this);
    }

    private void NotifyDisconnect()
    {
        this._onDisconnect?.Invoke(this);
    }

    /// <summary>
    /// The field is cleared first so WorkingAction may build a new connection, and the handlers are
    /// detached so they do not fire while the old one is disposed. NotifyDisconnect runs on the
    /// thread pool without being awaited, so a slow or throwing listener does not hold up or fail
    /// the reset.
    /// </summary>
    private async Task ResetConnection()
    {
        k_ClientConnection? clientConnection = this._clientConnection;
        this._clientConnection = null;
        if (clientConnection != null)
        {
            clientConnection.GetSession().GetWebSocketClient().ConnectingFailedAsync -= OnConnectingFailed;
            clientConnection.GetSession().GetWebSocketClient().Connected -= OnConnect;
            clientConnection.GetSession().GetDataSourceProcessor().DataSourceProcessedAsync -= OnSessionEvent;
            await clientConnection.DisposeAsync();
            Task.Run(NotifyDisconnect);
            this._logger.Info("Disconnected.");
        }
    }

    private byte[] GetServerPublicKeyData()
    {
        return this._registration.SPuk;
    }

    /// <summary>
    /// Hooked to the job host's job started handler in CreateClientConnection; copies the job's
    /// name and arguments into NewJobArgs.
    /// </summary>
    private void ReportNewJob(IClientJob job)
    {
        this._onNewJob?.Invoke(this, new NewJobArgs(job.Name, job.Arguments));
    }

    /// <summary>
    /// Every added event first updates the execution state. Only a high priority event, with a
    /// registration present and the main loop not running, is sent at once through a short-lived
    /// connection whose sole data source is a new SessionEventDataSource over the same storage.
    /// </summary>
    private async Task OnSessionEventAdded(object source, EventArgs<k_SessionEventInfo> args)
    {
        SetExecutingState(args.Value.Event);
        if (!args.Value.HighPriority || !this._registration.IsRegistered || IsRunning)
        {
            return;
        }

        this._logger.Debug("Session event high priority reported {event}.", args.Value.Event);
        Exception? exception = null;
        var reported = new AsyncManualResetEvent();
        try
        {
            var networkCredential = Dralevio.Framework.Net.CredentialsHelper.CreateMachineNetworkCredentials(this._registration.MachineGuid.Value, this._registration.RegistrationToken);
            var sender = CreateSessionEventsDataSource();
            var clientConnection = (k_ClientConnection)await this.CreateClient(this._registration, networkCredential, this._stopSource.Token, sender);
            try
            {
                clientConnection.GetSession().GetDataSourceProcessor().DataSourceProcessedAsync += OnSessionEventResult;
                try
                {
                    // Waits up to 30 seconds for OnSessionEventResult. A timeout counts as an
                    // error only while the sender still holds data; if it has drained, the events
                    // are treated as sent.
                    await reported.WaitAsync().WithTimeout(TimeSpan.FromSeconds(30));
                }
                catch (TimeoutException)
                {
                    if (sender.HasData)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                clientConnection.GetSession().GetDataSourceProcessor().DataSourceProcessedAsync -= OnSessionEventResult;
                await clientConnection.SafeDisposeAsync();
            }

            // An exception captured from a failed round is rethrown only after the connection is
            // disposed, and like any error after the early return it ends as a logged warning
            // rather than reaching the storage's event raiser.
            if (exception is not null)
            {
                throw exception;
            }

            this._logger.Debug("Session event high priority reported {event}.", args.Value.Event);
        }
        catch (Exception ex)
        {
            this._logger.Warn(ex, "Sending high priority session event {event} failed. {Message}", args.Value.Event, ex.Message);
        }

        // Ignores rounds from other sources. Each round of the sender overwrites the captured
        // exception, and the wait is released when a round fails or the sender has nothing left to
        // send.
        Task OnSessionEventResult(DataSourceProcessedEventArgs result)
        {
            if (result.Source is not SessionEventDataSource dataSource)
            {
                return Task.CompletedTask;
            }

            exception = (result.Failed ? result.Exception : null);
            if (result.Failed || !dataSource.HasData)
            {
                reported.Set();
            }

            return Task.CompletedTask;
        }
    }

    private static IDictionary<string, Func<ISecurityContext, MessageContext, RpcProcessorBase>> GetHandlers()
    {
        return new Dictionary<string, Func<ISecurityContext, MessageContext, RpcProcessorBase>>();
    }

    /// <summary>
    /// A new instance on each call, over the shared session event storage; used by both the main
    /// connection and the high priority path.
    /// </summary>
    private SessionEventDataSource CreateSessionEventsDataSource()
    {
        return new SessionEventDataSource(this._loggerFactory, this._sessionEventStorage);
    }

    /// <summary>
    /// All three services must be registered before WorkingAction builds a connection, since
    /// GetDataSources resolves them with FindThrow.
    /// </summary>
    private bool TryFindMonitoringServices()
    {
        return _serviceLocator.TryFind<IPerformanceMonitor>(out _) && _serviceLocator.TryFind<IStatisticsManager>(out _) && _serviceLocator.TryFind<IAppTracker>(out _);
    }

    /// <summary>
    /// Event types other than ExecutionStart and ExecutionStop leave the flag unchanged.
    /// </summary>
    private void SetExecutingState(e_SystemActivityEvent eventType)
    {
        switch (eventType)
        {
            case e_SystemActivityEvent.ExecutionStart:
                if (!this._isExecuting)
                {
                    this._isExecuting = true;
                }
                break;

            case e_SystemActivityEvent.ExecutionStop:
                this._isExecuting = false;
                break;
        }
    }
}
