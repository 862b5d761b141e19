/*
 * Hosts a named-pipe message server for this instance, then starts a copy of the running
 * executable as a child process under a watchdog that pings that same pipe name. The child gets
 * this instance's name as its first command-line argument, optionally followed by assembly, type,
 * method and Base64-encoded JSON options. Exit raises ShouldExit, which the connected child
 * observes through its proxy, and then stops the watchdog.
 */
using System;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Module;
using GarmeVan.Common.Processes;
using GarmeVan.Configuration;
using GarmeVan.Watchdog;

namespace GarmeVan.Executer
{
    public partial class Executer : IDisposable, IExecuter
    {
        private static readonly JsonRPC.IdIntValue NextId = new JsonRPC.IdIntValue(0);

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Built from the current process id and NextId.Next, and reused as the pipe name and as
        /// the child's first command-line argument.
        /// </summary>
        private readonly string Name = string.Format(EXECUTER_NAME_FORMAT, ProcessEx.CurrentProcessId, NextId.Next);

        private readonly MessageServer MessageServer;

        private Watchdog.Watchdog Watchdog;

        public Executer()
        {
            // The handler registers this instance before the server starts, so its members can be
            // called once a client connects.
            MessageServer = NetPipeServer.MessageServer(MessageServerNames.Executer(Name));
            MessageServer.Handler.RegisterInstance(this);
            MessageServer.Start();
        }

        public IMessageHandler Handler => MessageServer.Handler;

        public void Start() => Start(null, null, null, null, null);

        public event ExecuterShouldExitEventHandler ShouldExit;

        public void Start(string assemblyPath, string typeName, string methodName, JObject arguments = null,
            RunAsConfig runAsConfig = null)
        {
            // The lock serializes this with the Finished callback that clears Watchdog.
            lock (_syncRoot)
            {
                var executablePath = Assembly.GetExecutingAssembly().Location;
                var cmdLine = new StringBuilder();
                cmdLine.Append(Name);
                // Options are written only when assemblyPath is set; a null typeName or methodName
                // is still written, as an empty quoted value.
                if (assemblyPath != null)
                {
                    cmdLine.Append($" {ARGUMENT_OPTION_ASSEMBLY_PATH}=\"{assemblyPath}\"");
                    cmdLine.Append($" {ARGUMENT_OPTION_TYPE_NAME}=\"{typeName}\"");
                    cmdLine.Append($" {ARGUMENT_OPTION_METHOD_NAME}=\"{methodName}\"");
                    if (arguments != null)
                    {
                        var json = arguments.ToString();
                        // Base64 keeps quotes and spaces in the JSON from breaking the command
                        // line, e.g. {"a":1} becomes eyJhIjoxfQ==.
                        var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                        cmdLine.Append($" {ARGUMENT_OPTION_ARGUMENTS}=\"{base64}\"");
                    }
                }

                // Each call creates a new watchdog and replaces the previous reference.
                Watchdog = new Watchdog.Watchdog();
                var config = new WatchdogConfig()
                {
                    PingBehavior = new PingBehaviorConfig()
                    {
                        PingType = Configuration.PingType.Process,
                        Name = MessageServerNames.Executer(Name),
                        WaitTillPongerIsConnected = true
                    },
                    RunAs = runAsConfig ?? new RunAsConfig(),
                    Process = new ProcessConfig()
                    {
                        StartAsChildProcess = true,
                        FilePath = executablePath,
                        Arguments = cmdLine.ToString()
                    },
                    ExitBehavior = new ExitBehaviorConfig()
                    {
                        RestartBehavior = new RestartBehaviorConfig()
                        {
                            AllowRestarts = true
                        }
                    }
                };

                // Clearing the field once the watchdog finishes leaves Exit nothing to stop.
                Watchdog.Finished += _ => { lock (_syncRoot) { Watchdog = null; } };

                Watchdog.Start(config);
            }
        }

        public void Exit()
        {
            // Raised before stopping the watchdog, so a connected child can set its exit event
            // over the pipe.
            ShouldExit?.Invoke();
            Watchdog?.Stop();
        }

        public void Dispose()
        {
            // Exit runs before the server is disposed, so ShouldExit can still reach the child.
            Exit();
            MessageServer?.Dispose();
        }
    }
}
