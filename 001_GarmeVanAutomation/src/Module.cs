/*
 * Reads the command-line arguments and waits for the service. It then connects to the service
 * through a named-pipe message client and gets proxies for startup and system calls. Each /ss or
 * /startupsettings option followed by a path has that file's JSON parsed into startup settings and
 * sent to the service. Any other argument prints a help banner. The proxies are assigned before
 * the argument loop, which the settings step depends on.
 */
using System;
using System.IO;
using System.Linq;

using JsonRPC;
using JsonRPC.Windows.NetPipes;

using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;

namespace GarmeVan.Automation
{
    public sealed class Module
    {
        private IGarmeVanServiceStartup _startup;
        private IGarmeVanServiceSystem _system;

        public void Run()
        {
            // Skip(1) drops the first element, which GetCommandLineArgs fills with the
            // executable's path.
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            HandleArguments(args);
        }

        private void HandleArguments(string[] args)
        {
            using (var ctrl = new GarmeVanServiceController())
            {
                ctrl.WaitForGarmeVanServicesRunning(false);
                using (var client = NetPipeClient.MessageClient(MessageServerNames.Service, "Communicator"))
                {
                    client.Start(int.MaxValue, failEarlyWhenNoServerExists: false);
                    _startup = client.GetProxy<IGarmeVanServiceStartup>();
                    _system = client.GetProxy<IGarmeVanServiceSystem>();

                    for (var i = 0; i < args.Length; i++)
                    {
                        var arg = args[i].ToLowerInvariant();

                        // The path is consumed by advancing i, so "/ss a.json" counts as one
                        // option. A trailing /ss with no path falls through to the help text.
                        if ((arg == "/ss" || arg == "/startupsettings") && i + 1 < args.Length)
                        {
                            var path = args[++i];
                            ApplyStartupSettings(path);
                        }
                        else
                        {
                            Console.WriteLine("GarmeVan Automation module.");
                            Console.WriteLine("For more information see");
                            Console.WriteLine("https://garmevanios.com/support/docu");
                        }
                    }
                }
            }
        }

        private void ApplyStartupSettings(string path)
        {
            // Reading and parsing happen outside the try, so a missing file or invalid JSON throws
            // out of Run instead of setting the exit code.
            var startupSettings = StartupSettings.FromJson(File.ReadAllText(path), true, _system.GarmeVanUserCredentials);

            try
            {
                _startup.ApplyStartupSettingsAsync(startupSettings).GetAwaiter().GetResult();
                Console.WriteLine("Startupsettings applied successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The failure is reported only through the exit code, and later arguments are
                // still processed.
                Environment.ExitCode = 1;
            }
        }
    }
}
