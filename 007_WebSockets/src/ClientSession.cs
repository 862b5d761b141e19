/*
 * Builds and runs one client session over a WebSocket. CreateContainer wires the socket client,
 * message bus, JSON-RPC data source processor and policies as container singletons, so each
 * interface resolves to shared instances. Initialize resolves these once, registers data sources
 * and subscribes to incoming messages. StartAsync initializes on demand and then starts each
 * processor in turn. WaitForConnectionAsync waits for the socket client to connect or fail,
 * turning a failure into NotConnectedException. DisposeAsync stops the processors, unhooks the
 * message handler and disposes the container, after which Initialize throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft;
using Microsoft.VisualStudio.Threading;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Messaging.Net50;
using WebSocketClient = Dralevio.Framework.Net.Messaging.Net50.WebSocketClient;
using NotConnectedException = Dralevio.Longinus.Client.Net.NotConnectedException;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;
using Dralevio.Framework.Serialization;
using Dralevio.Framework.Threading;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.Net.WebSockets.Messaging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using ClientCommandResult = Dralevio.Longinus.Client.Net.WebSockets.JsonRpc.ClientCommandResult;

/// <summary>
/// A non-null Processors list is what marks a session as initialized, and each session owns its own
/// container.
/// </summary>
internal class ClientSession : IDisposableAsync
{
    #region Fields

    protected readonly ILogger Logger;
    protected static readonly string loggerName = "5aef88e8414f42c6bcce1a223cc2c1c3";
    protected readonly ILoggerFactory LoggerFactory;
    private readonly bool validateServerCertificate;
    protected IUnityContainer Container;
    protected List<IProcessor> Processors;
    protected readonly ICredentials Credentials;
    protected readonly ClientJobSecurityContext SecurityContext;
    /// <summary>
    /// Static, so every session in the process shares one scheduler; its concurrency limit is
    /// ProcessorCount * 8, for example 32 on a 4-core machine, and it is handed to each JSON-RPC
    /// processor.
    /// </summary>
    private static LimitedConcurrencyLevelTaskScheduler taskScheduler = new LimitedConcurrencyLevelTaskScheduler("80608951317b4bc9b205c49a7265633c", Environment.ProcessorCount * 8);
    /// <summary>
    /// Only read and written through GetConnection and SetConnection; nothing else in this class
    /// uses it.
    /// </summary>
    private k_ClientConnection connection;
    private bool isStarted;
    private IDataSourceRegistry<ClientCommandData, ClientCommandResult> dataSourceRegistry;
    private DataSourceProcessor<ClientCommandData, ClientCommandResult> dataSourceProcessor;
    private WebSocketClient webSocketClient;
    private readonly Uri serverUri;
    private bool isDisposed;

    #endregion

    #region Constructors

    /// <summary>
    /// Only stores the arguments; nothing is resolved or connected until Initialize, and each of
    /// the four reference arguments is checked for null first.
    /// </summary>
    public ClientSession(ILoggerFactory loggerFactory, Uri endpointUri, bool validateServerCertificate, ICredentials credentials, ClientJobSecurityContext securityContext)
    {
        Requires.NotNull(endpointUri, "endpointUri");
        Requires.NotNull(credentials, "credentials");
        Requires.NotNull(loggerFactory, "loggerFactory");
        Requires.NotNull(securityContext, "securityContext");

        Logger = loggerFactory.Create(loggerName);
        LoggerFactory = loggerFactory;
        serverUri = endpointUri;
        this.validateServerCertificate = validateServerCertificate;
        Credentials = credentials;
        SecurityContext = securityContext;
    }

    #endregion

    public virtual k_ClientConnection GetConnection()
    {
        return connection;
    }

    public virtual void SetConnection(k_ClientConnection value)
    {
        connection = value;
    }

    public virtual void Initialize()
    {
        ThrowIfDisposed();

        // Makes repeated calls no-ops, so a second call neither builds a second container nor
        // subscribes the message handler twice.
        if (Processors != null)
        {
            return;
        }

        Container = CreateContainer();
        // ResolveAll returns the named IProcessor registrations: the message bus and the JSON-RPC
        // processor.
        Processors = Container.ResolveAll<IProcessor>().ToList();
        // These three resolves go through singleton registrations. The processor and the registry
        // come from the same JSON-RPC singleton, and the socket client is the one the bus uses.
        SetDataSourceProcessor(Container.Resolve<DataSourceProcessor<ClientCommandData, ClientCommandResult>>());
        SetDataSourceRegistry(Container.Resolve<IDataSourceRegistry<ClientCommandData, ClientCommandResult>>());
        SetWebSocketClient(Container.Resolve<WebSocketClient>());

        // CreateContainer registers no IDataSource here, so this loop only does work when an
        // override adds named ones. Each one must implement the generic interface, or the foreach
        // cast throws InvalidCastException.
        foreach (IDataSource<ClientCommandData, ClientCommandResult> dataSource in Container.ResolveAll<IDataSource>())
        {
            GetDataSourceRegistry().Register(dataSource);
        }

        // Subscribed on the shared bus and removed again in DisposeAsync.
        Container.Resolve<IMessageBus>().MessageReceivedAsync += OnMessageReceivedAsync;
    }

    /// <summary>
    /// Processors start one at a time in list order. If one StartAsync throws, the started flag
    /// stays false even though earlier processors are already running.
    /// </summary>
    public async Task StartAsync()
    {
        if (IsStarted())
        {
            return;
        }

        if (Processors == null)
        {
            Initialize();
        }

        foreach (IProcessor processor in Processors)
        {
            Logger.Info(ResourceStringDecoder.GetString(-1797224023), processor.GetType().Name);

            await processor.StartAsync();
        }

        SetStarted(true);
    }

    public async Task StopProcessorsAsync()
    {
        if (!IsStarted())
        {
            return;
        }

        // Unlike StartAsync, all processors are stopped concurrently, and the flag is cleared only
        // after every stop has completed.
        await Task.WhenAll(Processors.Select(processor => processor.StopAsync()));

        SetStarted(false);
    }

    public bool IsStarted()
    {
        return isStarted;
    }

    private void SetStarted(bool value)
    {
        isStarted = value;
    }

    /// <summary>
    /// Resolves the client straight from Container, so Initialize or StartAsync must have built it.
    /// If the client is already connected, this returns at once.
    /// </summary>
    public async Task WaitForConnectionAsync(TimeSpan timeout)
    {
        var client = Container.Resolve<WebSocketClient>();
        if (client.IsConnected)
        {
            return;
        }

        // note this state is used to signal the waiting async operation
        var connectedEvent = new AsyncManualResetEvent(false, allowInliningAwaiters: false);
        // Written by OnConnectingFailed before it sets the event, and read after the wait to
        // choose the exception.
        ConnectingFailedReason failedReason = ConnectingFailedReason.None;
        string failedDetail = null;

        Task OnConnectingFailed(ConnectingFailedReason reason, string detail)
        {
            failedReason = reason;
            failedDetail = detail;

            connectedEvent.Set();

            return Task.CompletedTask;
        }

        void OnConnected()
        {
            connectedEvent.Set();
        }

        // The handlers are attached before IsConnected is checked a second time. A connection made
        // between the first check and this subscription is therefore still seen instead of waited
        // on until the timeout.
        client.ConnectingFailedAsync += OnConnectingFailed;
        client.Connected += OnConnected;

        try
        {
            // note we have explicit timeout exception

            try
            {
                if (!client.IsConnected)
                {
                    // Waits for the event to be set by one of the handlers
                    await connectedEvent.WaitAsync().WithTimeout(timeout);
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported as OperationTimedOut with the timeout message appended. It
                // is thrown from inside the try, so the finally still detaches both handlers.
                throw new NotConnectedException(ConnectingFailedReason.OperationTimedOut, "Connection failed. " + ex.Message);
            }
        }
        finally
        {
            // cancel handler/s
            client.ConnectingFailedAsync -= OnConnectingFailed;
            // Detaching here keeps the short-lived local handlers from staying on the long-lived
            // client after this call returns or throws.
            client.Connected -= OnConnected;
        }

        // Either handler releases the wait, so the connection state is checked again to tell
        // success from failure.
        if (client.IsConnected)
        {
            return;
        }

        Exception exception;

        // was this due to invalid credentials?
        switch (failedReason)
        {
            // Both credential-related reasons share one message. Any reason not listed, including
            // None, gets the generic message with the failure detail appended.
            case ConnectingFailedReason.AccessDenied:
            case ConnectingFailedReason.AuthorizationFailed:

                exception = new NotConnectedException(failedReason, "Access denied. Check supplied credentials.");

                break;

            case ConnectingFailedReason.ServerError:

                exception = new NotConnectedException(failedReason, "A server side error has occurred.");

                break;

            default:

                exception = new NotConnectedException(failedReason, "Connection failed. " + failedDetail);

                break;
        }

        throw exception;
    }

    public IDataSourceRegistry<ClientCommandData, ClientCommandResult> GetDataSourceRegistry()
    {
        return dataSourceRegistry;
    }

    private void SetDataSourceRegistry(IDataSourceRegistry<ClientCommandData, ClientCommandResult> value)
    {
        dataSourceRegistry = value;
    }

    public DataSourceProcessor<ClientCommandData, ClientCommandResult> GetDataSourceProcessor()
    {
        return dataSourceProcessor;
    }

    private void SetDataSourceProcessor(DataSourceProcessor<ClientCommandData, ClientCommandResult> value)
    {
        dataSourceProcessor = value;
    }

    public WebSocketClient GetWebSocketClient()
    {
        return webSocketClient;
    }

    private void SetWebSocketClient(WebSocketClient value)
    {
        webSocketClient = value;
    }

    public Uri GetServerUri()
    {
        return serverUri;
    }

    /// <summary>
    /// Only a MessageResponse with status ReconnectRequired starts a reconnect; every other message
    /// is ignored, and the returned task is always already completed.
    /// </summary>
    private Task OnMessageReceivedAsync(Message message)
    {
        MessageResponse response = message as MessageResponse;
        if (response != null && response.Status == MessageResponseStatus.ReconnectRequired)
        {
            GetWebSocketClient().Reconnect();
        }

        return Task.CompletedTask;
    }

    private void ThrowIfDisposed()
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException(ResourceStringDecoder.GetString(-1797222746));
        }
    }

    /// <summary>
    /// The flag is set before any await, so a second call returns immediately instead of stopping
    /// and disposing twice.
    /// </summary>
    public virtual async Task DisposeAsync()
    {
        if (isDisposed)
        {
            return;
        }

        isDisposed = true;

        Logger.Info("Disposing");

        if (IsStarted())
        {
            await StopProcessorsAsync().ConfigureAwait(false);
        }

        // de-register message handler
        if (Container != null && Container.IsRegistered<IMessageBus>())
        {
            // Resolving IMessageBus returns the same MessageBus singleton that Initialize
            // subscribed on, so this removes the handler that was actually added.
            Container.Resolve<IMessageBus>().MessageReceivedAsync -= OnMessageReceivedAsync;
        }

        Container.SafeDispose(null);

        Logger.Info("Disposed");
    }

    protected WebSocketClient CreateWebSocketClient(IUnityContainer container)
    {
        // The reconnect policy comes from the container singleton, so every client built from one
        // container shares it.
        return new WebSocketClient(LoggerFactory, GetServerUri(), validateServerCertificate, container.Resolve<IReconnectPolicy>(), Credentials);
    }

    protected static ISendingPolicy CreateSendingPolicy(IUnityContainer container)
    {
        // The container parameter is unused, and each call returns a new policy. The singleton
        // registration in CreateContainer limits this to one policy per container.
        return new ServerRetryPolicy
        (
            TimeSpan.Zero,
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(60),
            TimeSpan.FromSeconds(600)
        );
    }

    private static ITextSerializer CreateTextSerializer(IUnityContainer container)
    {
        return NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false);
    }

    /// <summary>
    /// The data source message bus resolves to the MessageBus singleton. The static shared
    /// scheduler sets the processor's concurrency limit.
    /// </summary>
    private static JsonRpcDataSourceProcessor<ClientCommandData, ClientCommandResult> CreateJsonRpcProcessor(IUnityContainer container)
    {
        Requires.NotNull(container, "container");

        // note that we are setting standard concurrency level here indirectly
        return new JsonRpcDataSourceProcessor<ClientCommandData, ClientCommandResult>(
            container.Resolve<ILoggerFactory>(),
            container.Resolve<IDataSourceMessageBus>(),
            container.Resolve<ITextSerializer>(),
            container.Resolve<ISendingPolicy>(),
            taskScheduler
        );
    }

    /// <summary>
    /// Registration order matters little, because factories run only when a type is resolved. The
    /// lambdas call Resolve at that time, which is why jsonRpcProcessorFactory can refer to a type
    /// that is registered after it.
    /// </summary>
    protected virtual IUnityContainer CreateContainer()
    {
        UnityContainer a = new UnityContainer();

        // generic dependencies
        a.RegisterInstance<TaskScheduler>("0161aa6c8cc647c7ac7892337950fac3", taskScheduler);
        a.RegisterType<IMessageBinarySerializer, MessageBinarySerializer<MessageRequest, MessageResponse>>
        (
            new ContainerControlledLifetimeManager()
        );
        a.RegisterType<IBinarySerializer<Message>, MessageBinarySerializer<MessageRequest, MessageResponse>>
        (
            new ContainerControlledLifetimeManager()
        );

        // provides singleton semantics
        a.RegisterType<IReconnectPolicy, ReconnectPolicy>
        (
            new ContainerControlledLifetimeManager()
        );

        // provides singleton semantics
        a.RegisterFactory<ISendingPolicy>
        (
            CreateSendingPolicy,
            new ContainerControlledLifetimeManager()
        );

        a.RegisterFactory<ITextSerializer>
        (
            CreateTextSerializer,
            new ContainerControlledLifetimeManager()
        );

        // registrations for the WebSocketClient client
        a.RegisterFactory<WebSocketClient>
        (
            CreateWebSocketClient,
            new ContainerControlledLifetimeManager()
        );
        // Sender and receiver both resolve to the singleton socket client, so MessageBus sends and
        // receives through the same connection.
        a.RegisterFactory<IReceiver<ArraySegment<byte>>>
        (
            _ =>
            {
                return _.Resolve<WebSocketClient>();
            }
        );
        a.RegisterFactory<ISender<ArraySegment<byte>>>
        (
            _ =>
            {
                return _.Resolve<WebSocketClient>();
            }
        );

        a.RegisterInstance(typeof(ILoggerFactory), LoggerFactory);
        a.RegisterInstance(typeof(ILogger), LoggerFactory.Create(ResourceStringDecoder.GetString(-1797222583)));

        // general dependencies

        // using singletons to make sure scopes share the same instance
        a.RegisterType<MessageBus>
        (
            new ContainerControlledLifetimeManager(),
            new InjectionConstructor
            (
                // minimum registrations needed to instantiate MessageBus type
                typeof(ILoggerFactory),
                typeof(ISender<ArraySegment<byte>>),
                typeof(IReceiver<ArraySegment<byte>>),
                typeof(IBinarySerializer<Message>)
            )
        );
        // IMessageBus, IDataSourceMessageBus and the named IProcessor all resolve to the one
        // MessageBus singleton. The handler from Initialize and the JSON-RPC processor therefore
        // see the same traffic.
        a.RegisterFactory<IMessageBus>
        (
            _ =>
            {
                return _.Resolve<MessageBus>();
            }
        );
        a.RegisterFactory<IDataSourceMessageBus>
        (
            _ =>
            {
                // note explicit resolution of the message bus to avoid cyclic dependency
                return _.Resolve<MessageBus>();
            }
        );

        // data source processors

        // setups up general dependency to the message bus
        a.RegisterFactory<IProcessor>
        (
            "c1e125ccc74146ac90dc7be112d4097b",
            _ =>
            {
                // note explicit resolution of the message bus to avoid cyclic dependency
                return _.Resolve<MessageBus>();
            }
        );

        // registering json-rpc data source processor instance with container

        Func<IUnityContainer, JsonRpcDataSourceProcessor<ClientCommandData, ClientCommandResult>> jsonRpcProcessorFactory = _ =>
        {
            // Resolves the concrete singleton registered just below, so every interface mapped
            // through this factory gets that same instance.
            return _.Resolve<JsonRpcDataSourceProcessor<ClientCommandData, ClientCommandResult>>();
        };

        // registering singleton with container
        a.RegisterFactory<JsonRpcDataSourceProcessor<ClientCommandData, ClientCommandResult>>
        (
            CreateJsonRpcProcessor,
            new ContainerControlledLifetimeManager()
        );

        // The registry, the second named IProcessor and the DataSourceProcessor base type all
        // resolve to one JSON-RPC processor. Data sources added to the registry are served by the
        // processor that StartAsync starts.
        a.RegisterFactory<IDataSourceRegistry<ClientCommandData, ClientCommandResult>>(jsonRpcProcessorFactory);
        a.RegisterFactory<IProcessor>
        (
            "d8aeff764f0346bd8d583cc66e190459",
            jsonRpcProcessorFactory
        );
        a.RegisterFactory<DataSourceProcessor<ClientCommandData, ClientCommandResult>>(jsonRpcProcessorFactory);
        // Registered as an instance, so consumers resolving ISecurityContext receive the object
        // passed to the constructor.
        a.RegisterInstance(typeof(ISecurityContext), SecurityContext);

        // The session keeps this container in Container and disposes it in DisposeAsync, together
        // with the singletons it created.
        return a;
    }
}
