/*
 * Builds a DryIoc container that holds the GarmeVan modules, proxies to the GarmeVan service and
 * two named-pipe endpoints, then hands that container to the application window. The constructor
 * only creates and registers objects. Start connects the client, starts the server and shows the
 * window, in that order. Errors reported by the server's handler are logged through the
 * container's ILogger, and Dispose releases the container.
 */
using System;
using System.Windows;
using DryIoc;
using JsonRPC;
using JsonRPC.Exceptions;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Storage;
using GarmeVan.Startup.Ui.Views.Windows;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Shell;
using GarmeVan.SiteRemote;
using GarmeVan.Startup.Sensors;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

/// <summary>
/// GarmeVan remote services
/// </summary>
internal sealed class KioskServiceHost : IDisposable
{
    /// <summary>
    /// Dependency container holding the services
    /// </summary>
    private readonly Container _container;

    /// <summary>
    /// Message server listening for remote access
    /// </summary>
    private readonly MessageServer _messageServer;

    /// <summary>
    /// Remote message client
    /// </summary>
    private MessageClient _messageClient;

    /// <summary>
    /// Creates the container with the services the setup tool's view models ask for
    /// </summary>
    public KioskServiceHost()
    {
        _container = new Container();
        // The setup tool's own server: its handler takes the RPC instances of the modules (SiteRemote, Localization).
        _messageServer = NetPipeServer.MessageServer("GarmeVan.Startup");
        _messageServer.Handler.Error += OnServerError;
        // The client to the GarmeVan service is created before the modules because the logger and
        // the service proxies registered below all use this one client.
        _messageClient = NetPipeClient.MessageClient(MessageServerNames.Service, "GarmeVan.Startup");

        var environment = new GarmeVan.Modules.Environment.Environment(JsonSerializerHelper.DefaultSerializer, _container);
        var logger = new GarmeVan.Modules.Logger.Logger(_messageClient, "GarmeVan.Startup");
        var portResolver = new RegistryPortResolver();
        // Registering the container under IContainer lets types the container builds take the
        // container itself as a dependency.
        _container.RegisterInstance<IContainer>(_container);
        // This is the same handler instance that Localization receives below, so modules and
        // resolved types share one RPC handler.
        _container.RegisterInstance(_messageServer.Handler);
        _container.RegisterInstance<IEnvironment>(environment);
        _container.RegisterInstance<ILogger>(logger);
        _container.RegisterInstance(new GetStringOptions());
        _container.RegisterInstance<ILocalization>(new GarmeVan.Modules.Localization.Localization(logger, environment, _messageServer.Handler));
        // The same resolver instance goes to the blackboard and client registration services. Its
        // Port getter reads the registry on every access, so a changed value is picked up without
        // re-registering.
        _container.RegisterInstance<IRemoteClientPortResolver>(portResolver);
        _container.RegisterInstance<ICryptography>(new GarmeVan.Modules.Cryptography.Cryptography());
        _container.RegisterInstance<IBlackboardService>(new BlackboardService(portResolver));
        _container.RegisterInstance<IClientRegistrationService>(new ClientRegistrationService(portResolver));
        // The storage subscribes to the runtime's events; without a running runtime SiteRemote goes without a storage.
        _container.RegisterDelegate<IStorage>(r =>
        {
            // The delegate runs only when IStorage is resolved, not when it is registered. The
            // runtime connection is therefore attempted at that moment.
            try
            {
                return new GarmeVan.Modules.Storage.Storage(environment,
                    NetPipeClient.MessageClient(MessageServerNames.Runtime, "GarmeVan.Startup").GetProxy<IRuntime>());
            }
            catch (NotConnectedRPCException)
            {
                return null;
            }
        }, Reuse.Singleton);
        // The container builds SiteRemote from the registrations above and reuses that one
        // instance afterwards.
        _container.Register<ISiteRemote, GarmeVan.Modules.SiteRemote.SiteRemote>(Reuse.Singleton);
        _container.Register<KeyboardActivityMonitor, KeyboardActivityMonitor>(Reuse.Singleton);
        // These proxies are obtained before Start runs, so calls made through them depend on Start
        // having started the client first.
        _container.RegisterInstance(_messageClient.GetProxy<IGarmeVanServiceUsers>());
        _container.RegisterInstance(_messageClient.GetProxy<IGarmeVanServiceSystem>());
        _container.RegisterInstance(_messageClient.GetProxy<IGarmeVanServiceKeyboardDriver>());
        _container.RegisterInstance(_messageClient.GetProxy<IGarmeVanServiceRuntime>());
        _container.RegisterInstance(_messageClient.GetProxy<IGarmeVanServiceStartup>());
        _container.RegisterInstance(_messageClient.GetProxy<IFileSystem>());
    }

    /// <summary>
    /// Connects to the service, serves the modules and shows the application window
    /// </summary>
    public void Start()
    {
        // The client is started with 10000 and false before the server starts and before the
        // window can resolve anything that calls the service.
        _messageClient.Start(10000, false);
        _messageServer.Start();
        // The window receives the container so it can resolve its view models from the
        // registrations made in the constructor.
        new ApplicationWindow(_container).Show();
    }

    /// <summary>
    /// Disposes the SiteRemote service
    /// </summary>
    public void Dispose()
    {
        // Only the container is disposed here. The message server is stopped separately through
        // Stop.
        _container.Dispose();
    }

    /// <summary>
    /// Called when MessageServer encounters an error
    /// </summary>        
    private void OnServerError(JsonRPC.Messages.Client.Error error, string messageId, string userName)
    {
        var logger = _container.Resolve<ILogger>();

        // When the trace is not empty, a newline is put in front of it so it begins on its own
        // line in the log. An empty trace adds nothing to the message.
        var stackTrace = error.ToException().StackTrace;
        if (!String.IsNullOrEmpty(stackTrace))
        {
            stackTrace = Environment.NewLine + stackTrace;
        }

        // An empty or null user name gives the plain message. Otherwise the remote user is named
        // before the same error code and message.
        if (String.IsNullOrEmpty(userName))
        {
            logger.Error($"ErrorCode: {(JsonRPC.Messages.Client.Error.ErrorCode)error.Code}, Message: {error.Message}{stackTrace}", "SiteRemote", LogType.FileAndServer);
        }
        else
        {
            logger.Error($"Remote user '{userName}' has encountered an exception. ErrorCode: {(JsonRPC.Messages.Client.Error.ErrorCode)error.Code}, Message: {error.Message}{stackTrace}", "SiteRemote", LogType.FileAndServer);
        }
    }

    /// <summary>
    /// Prepares the GarmeVan services
    /// </summary>
    public bool PrepareServices()
    {
        // The wait dialog is allowed while the services are being prepared, and the result reports
        // whether preparation succeeded.
        return WaitingForServices.PrepareGarmeVanServices(allowWaitDialog: true);
    }

    public void Stop()
    {
        _messageServer.Stop();
    }

    private ISiteRemote GetSiteRemote()
    {
        // Because ISiteRemote is registered with Reuse.Singleton, each call returns the same
        // instance.
        return _container.Resolve<ISiteRemote>();
    }

    private KeyboardActivityMonitor GetKeyboardActivityMonitor()
    {
        return _container.Resolve<KeyboardActivityMonitor>();
    }
}
