/*
 * Contract for a service that starts, stops and restarts asynchronously and has settable console
 * logging.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace GarmeVan.Remote.Client
{
    public interface IService
    {
        LogLevel ConsoleLogLevel { get; set; }

        bool ConsoleLogging { get; set; }

        Task StartAsync();

        Task StopAsync();

        Task RestartAsync();
    }
}
