/*
 * Entry point that either runs one installer command and exits, or builds and runs an ASP.NET Core
 * host as a Windows service or console app. In host mode, MachineService is registered once and
 * exposed both as a hosted service and as IServiceLocator. Console logging options come from the
 * command line. Kestrel binds a localhost port that is chosen while the server options are
 * configured, and that port is also written to the registry. Exit codes are 0 for a normal or
 * cancelled stop, 1 for a failed run or an unknown command, and 2 for a command with no
 * subcommand.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Fclp;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using GarmeVan.Remote.Client;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;
using LoggerFactory = Dralevio.Framework.Diagnostic.LoggerFactory;

namespace GarmeVan.Remote.Client
{
    public class Program
    {
        /// <summary>
        /// Created in the static constructor under the "Service" category, so it is ready before
        /// Main runs.
        /// </summary>
        protected static readonly ILogger Log;

        public static async Task<int> Main(string[] args)
        {
            // Only the first argument is checked, case-insensitively, so "/COMMAND addSettings"
            // selects installer mode but "x /command" does not.
            bool isInstallerCommand = args.Any() && (string.Equals(args.First(), "/command", StringComparison.OrdinalIgnoreCase) || string.Equals(args.First(), "-command", StringComparison.OrdinalIgnoreCase));
            if (isInstallerCommand)
            {
                // Installer mode returns before the unhandled-exception handler is attached and
                // before any host is built, so exceptions from the installer calls are not caught
                // in Main.
                return ExecuteInstallerCommands(args);
            }
            Log.Info("Starting as {0}", WindowsServiceHelpers.IsWindowsService() ? "Service" : "Console");
            SetUnhandledExceptionHandler();
            // RunAsync starts the host and its task completes when the host shuts down, so
            // awaiting it below covers the whole service run.
            Task task = CreateHostBuilder(args).UseSkoWindowsServiceLifetime().UseSkoConsoleLifetime().Build().RunAsync(default(System.Threading.CancellationToken));
            try
            {
                await task;
            }
            catch (TaskCanceledException)
            {
                // A cancelled run counts as an orderly stop and still returns 0.
                Log.Info("Service stopped.");
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Service stopped unexpectedly");
                return 1;
            }
            return 0;
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args).ConfigureServices(delegate(HostBuilderContext hostContext, IServiceCollection services)
            {
                bool isService = WindowsServiceHelpers.IsWindowsService();
                Microsoft.Extensions.Configuration.IConfiguration configuration = hostContext.Configuration;
                // The raw args are parsed when MachineServiceOptions are built. The factory
                // registrations make the hosted service and IServiceLocator resolve to the same
                // MachineService singleton.
                services.Configure(delegate(MachineServiceOptions options)
                {
                    ParseCommandLineArgs(isService, args, ref options);
                }).AddSingleton<MachineService>().AddHostedService((IServiceProvider t) => t.GetRequiredService<MachineService>())
                    .AddSingleton<IServiceLocator>((IServiceProvider t) => t.GetRequiredService<MachineService>())
                    .AddWebServices()
                    .Configure<HostOptions>((Microsoft.Extensions.Configuration.IConfiguration)configuration.GetSection("HostOptions"))
                    .AddLogging(delegate(ILoggingBuilder loggingBuilder)
                    {
                        loggingBuilder.AddNLog(hostContext.Configuration);
                    });
            }).ConfigureWebHostDefaults(delegate(IWebHostBuilder webBuilder)
            {
                webBuilder.UseStartup<Startup>().UseKestrel(delegate(KestrelServerOptions options)
                {
                    // The port search is given 5900 as its start and 100 as its second argument.
                    // The chosen port is logged and written to the registry before Kestrel listens
                    // on it.
                    int nextUnusedTcpPort = PortHelper.GetNextUnusedTcpPort(5900, 100);
                    Log.Info("Hosting using port {0}", nextUnusedTcpPort);
                    WritePortInRegistry(nextUnusedTcpPort);
                    // ListenLocalhost binds only the loopback interfaces, so other machines cannot
                    // reach the API directly.
                    options.ListenLocalhost(nextUnusedTcpPort);
                });
            });
        }

        private static void WritePortInRegistry(int port)
        {
#pragma warning disable CA1416 // running windows specific code as this client is supposed to run just in Windows environment
            using Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\DRALEVIO\\GarmeVan");
            // For the base port 5900 the value is removed, so its absence stands for that port.
            // Any other port, such as 5901, is stored as a DWORD under
            // HKLM\SOFTWARE\DRALEVIO\GarmeVan, and CreateSubKey creates that key if it is
            // missing.
            if (port == 5900)
            {
                registryKey.DeleteValue("RemoteClientContactPort", throwOnMissingValue: false);
                return;
            }
            registryKey.SetValue("RemoteClientContactPort", port);
#pragma warning restore CA1416 // running windows specific code as this client is supposed to run just in Windows environment
        }

        private static void ParseCommandLineArgs(bool isService, string[] args, ref MachineServiceOptions options)
        {
            FluentCommandLineParser commandLineParser = new FluentCommandLineParser();
            string strLogLevel = string.Empty;
            commandLineParser.Setup<string>("loglevel").Callback(delegate(string level)
            {
                strLogLevel = level;
            }).SetDefault("Debug");
            commandLineParser.Parse(args);
            LogLevel result;
            // The text is matched to a LogLevel name without regard to case, so "warning" gives
            // Warning, while text that is not a LogLevel name, such as "verbose", falls back to
            // Information.
            options.ConsoleLogLevel = (Enum.TryParse<LogLevel>(strLogLevel, ignoreCase: true, out result) ? result : LogLevel.Information);
            // Console output is turned on only when the process is not running as a Windows
            // service.
            options.ConsoleLogging = !isService;
        }

        protected static void SetUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The handler only logs; it does not stop the runtime from terminating.
            Log.Fatal("Unhandled exception: " + e.ExceptionObject.ToString());
        }

        private static int ExecuteInstallerCommands(string[] arguments)
        {
            // For example, "/command" alone returns 2, "/command addSettings" returns 0, and
            // "/command foo" returns 1.
            if (arguments.Length < 2)
            {
                return 2;
            }
            // Both spellings, "addEnvironement" and "addSettings", run the same step and are
            // compared case-insensitively.
            if (string.Equals(arguments[1], "addEnvironement", StringComparison.OrdinalIgnoreCase) || string.Equals(arguments[1], "addSettings", StringComparison.OrdinalIgnoreCase))
            {
#pragma warning disable CA1416 // running windows specific code as this client is supposed to run just in Windows environment
                k_ServiceInstaller.AddServiceSettings();
#pragma warning restore CA1416 // running windows specific code as this client is supposed to run just in Windows environment
                Log.Info("Added service settings");
                return 0;
            }
            if (string.Equals(arguments[1], "removeEnvironement", StringComparison.OrdinalIgnoreCase) || string.Equals(arguments[1], "removeSettings", StringComparison.OrdinalIgnoreCase))
            {
#pragma warning disable CA1416 // running windows specific code as this client is supposed to run just in Windows environment
                k_ServiceInstaller.RemoveServiceSettings();
#pragma warning restore CA1416 // running windows specific code as this client is supposed to run just in Windows environment
                Log.Info("Removed service settings");
                return 0;
            }
            return 1;
        }

        static Program()
        {
            Log = LoggerFactory.Default.Create("Service");
        }
    }
}
