/*
 * Registers SkoWindowsServiceLifetime as the host lifetime, together with event-log logging and a
 * content root at the application's base directory, but only when the process actually runs as a
 * Windows service; otherwise the builder is returned unchanged.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.Options;
using System;
using System.Runtime.Versioning;

namespace GarmeVan.Remote.Client
{
    [SupportedOSPlatform("windows")]
    internal static class SkoWindowsServiceLifetimeHostBuilderExtensions
    {
        public static IHostBuilder UseSkoWindowsServiceLifetime(this IHostBuilder hostBuilder)
        {
            // A no-op configure action keeps a single code path for both overloads.
            return hostBuilder.UseSkoWindowsServiceLifetime(_ => { });
        }

        public static IHostBuilder UseSkoWindowsServiceLifetime(this IHostBuilder hostBuilder, Action<WindowsServiceLifetimeOptions> configure)
        {
            if (WindowsServiceHelpers.IsWindowsService())
            {
                // A service does not start in the application's folder, so content is rooted at
                // its base directory instead.
                hostBuilder.UseContentRoot(AppContext.BaseDirectory);

                hostBuilder.ConfigureLogging((hostingContext, logging) =>
                {
                    logging.AddEventLog();
                });

                hostBuilder.ConfigureServices((hostContext, services) =>
                {
                    // Resolved as IHostLifetime, so the host's start and stop go through the
                    // lifetime class.
                    services.AddSingleton<IHostLifetime, SkoWindowsServiceLifetime>();
                    services.Configure<EventLogSettings>(settings =>
                    {
                        // A source name that is already set is kept; only an empty one falls back
                        // to the application name.
                        if (string.IsNullOrEmpty(settings.SourceName))
                        {
                            settings.SourceName = hostContext.HostingEnvironment.ApplicationName;
                        }
                    });
                    // The caller's action is applied to WindowsServiceLifetimeOptions.
                    services.Configure(configure);
                });
            }

            return hostBuilder;
        }
    }
}
