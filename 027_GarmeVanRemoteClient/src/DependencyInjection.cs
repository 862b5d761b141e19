/*
 * Registers gRPC service singletons with the .NET dependency injection container. Each
 * registration is a factory that obtains the instance from the application's IServiceLocator
 * instead of constructing it, so the container and the locator hand out the same object. Because
 * the services are singletons, each lookup runs at most once per container, on first resolution.
 */
using Microsoft.Extensions.DependencyInjection;
using Dralevio.Common.Components;
using Dralevio.Longinus.Client.Net;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client;

public static class DependencyInjection
{
    public static IServiceCollection AddWebServices(this IServiceCollection services)
    {
        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<ClientRegistrationService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<ClientMessageLoggerService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<SystemEventLoggerService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<AppJobManagerService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<ConfigurationsService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<BlackboardService>());

        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<AppTrackerService>());

        // Registered under the IClient interface, so consumers of the container can resolve the
        // client logic itself as well as the services.
        services.AddSingleton(t => t.GetRequiredService<IServiceLocator>().FindThrow<IClient>()); //make client logic available.

        return services;
    }
}
