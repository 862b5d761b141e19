using System.IO;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.Screenshot;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Net.WebSockets;

/// <summary>
/// Component of the remote client's loader configuration that creates the server connection: the stored registration,
/// the performance monitor over the Windows counters, the session events and their storage, the job manager, the command factory, the WebSocket client and its registrator,
/// registers them with the machine's locator and starts the client; Dispose stops it and takes them back.
/// </summary>
public sealed class WsClientComponent : IComponent
{
    private readonly List<(object service, Type type)> services = new();
    private IServiceLocator serviceLocator;
    private WsClient client;

    public void Initialize(IServiceLocator svLocator, object arguments)
    {
        serviceLocator = svLocator;
        var environment = svLocator.FindThrow<IProductEnvironmentDescription>();
        var blackboardManager = svLocator.FindThrow<IBlackboardManager>();
        var localSettings = svLocator.FindThrow<ILocalSettings>();
        var loggerFactory = svLocator.FindThrow<ILoggerFactory>();

        var registration = new k_ClientRegistration(Path.Combine(environment.ProductConfigDirectory, "Registration.dat"), blackboardManager);
        var sessionEventStorage = new SessionEventStorage(1000);
        var jobCreator = new ClientJobCreator();
        var commandFactory = new ClientCommandFactory(registration, loggerFactory, localSettings, svLocator.FindThrow<IScreenshotManager>());
        var maintenanceScreen = new MaintenanceScreenJobController(svLocator.FindThrow<IMaintenanceScreenManager>(), loggerFactory.Create("MaintenanceScreen"));
        client = new WsClient(loggerFactory, svLocator, registration, new k_ProxyClientJobCreator(), jobCreator,
            new k_ClientJobManager(Path.Combine(environment.ProductConfigDirectory, "Jobs.dat"), jobCreator), maintenanceScreen,
            new ClientStorageBase<IClientCommand>(1000), sessionEventStorage, commandFactory);
        var licenseFile = Path.Combine(environment.ProductConfigDirectory, "SessionEventStorage.dat");

        if (svLocator.TryFind(out IPerformanceCounterHelper counterHelper))
        {
            Register<IPerformanceMonitor>(new k_PerformanceMonitor(counterHelper));
        }
        Register<IClientRegistration>(registration);
        Register<IClientAutoRegistrationStatus>(registration);
        Register<ISessionInformation>(new k_SessionInformation(sessionEventStorage));
        Register<IClientCommandFactory>(commandFactory);
        Register<IClient>(client);
        Register<IClientDefaultConnectionManager>(client);
        Register<IClientRegistrator>(new ClientRegistrator(blackboardManager, localSettings, registration, client, licenseFile));
        _ = client.Start();
    }

    public object FindService(Type serviceType) => null;

    public void Dispose()
    {
        client?.Stop().GetAwaiter().GetResult();
        foreach (var (service, type) in services)
        {
            serviceLocator.TryUnregister(service, type);
        }
        services.Clear();
        client?.Dispose();
        client = null;
    }

    private void Register<TService>(TService service) where TService : class
    {
        if (serviceLocator.TryRegister(service))
        {
            services.Add((service, typeof(TService)));
        }
    }
}
