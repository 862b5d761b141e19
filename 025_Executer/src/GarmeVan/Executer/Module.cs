/*
 * Child-process entry point that connects back to the parent executer's pipe, named by the first
 * command-line argument. After connecting it starts ponging so the parent's watchdog sees it
 * alive. If any module option is given, it loads the named public static method and invokes it
 * with the client and optional decoded JSON arguments; otherwise it serves raw input through a
 * RemoteRawInputHandler. It then blocks until the pipe disconnects or the parent raises
 * ShouldExit.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Module;
using GarmeVan.Common.Processes;
using GarmeVan.Watchdog;

namespace GarmeVan.Executer
{
    public sealed partial class Module
    {
        public void Run()
        {
            // Index 0 is the executable path and index 1 the name that Executer.Start writes
            // first.
            var executerName = Environment.GetCommandLineArgs()[1];
            using (var exitEvent = new ManualResetEvent(false))
            using (var client = NetPipeClient.MessageClient(MessageServerNames.Executer(executerName), LogScope()))
            {
                // The try/catch guards against the event firing after exitEvent has been disposed.
                client.Disconnected += c => { try { exitEvent.Set(); } catch { } };
                // When no server exists, the method returns without ponging or invoking anything.
                if (!client.Start(5000, failEarlyWhenNoServerExists: true))
                    return;

                var remoteExecuter = client.GetProxy<IExecuter>();
                remoteExecuter.ShouldExit += () => { try { exitEvent.Set(); } catch { } };

                // Skips the executable path and the executer name.
                var arguments = Environment.GetCommandLineArgs().Skip(2).ToArray();
                var assemblyPath = GetArgumentValue(arguments, Executer.ARGUMENT_OPTION_ASSEMBLY_PATH);
                var typeName = GetArgumentValue(arguments, Executer.ARGUMENT_OPTION_TYPE_NAME);
                var methodName = GetArgumentValue(arguments, Executer.ARGUMENT_OPTION_METHOD_NAME);
                var arg64 = GetArgumentValue(arguments, Executer.ARGUMENT_OPTION_ARGUMENTS);
                // Any single option switches to module invocation; only a bare name selects raw
                // input handling.
                var loadGarmeVanModules =
                    assemblyPath != null || typeName != null || methodName != null || arg64 != null;

                RemoteRawInputHandler remoteRawInputHandler = null;
                if (!loadGarmeVanModules)
                {
                    remoteRawInputHandler = new RemoteRawInputHandler(client);
                }

                // start to pong as soon as possible in order comply with the WatchDog
                Ponger.Current.Start(MessageServerNames.Executer(executerName), pingerMustExist: true);

                if (loadGarmeVanModules)
                {
                    // With no assembly path, the type is looked up in this executable's own
                    // assembly; GetFullPath resolves a relative path against the current
                    // directory.
                    var executableAssembly = assemblyPath == null
                        ? Assembly.GetExecutingAssembly()
                        : Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
                    var executableType = typeName != null
                        ? executableAssembly.GetType(typeName)
                        : throw new ArgumentException($"argument {Executer.ARGUMENT_OPTION_TYPE_NAME} is missing");
                    // Only public static methods are found.
                    var executableMethodInfo = methodName != null
                        ? executableType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static)
                        : throw new ArgumentException($"argument {Executer.ARGUMENT_OPTION_METHOD_NAME} is missing");

                    JObject remoteInvocationArguments = null;
                    if (arg64 != null)
                    {
                        var base64Decoded = Convert.FromBase64String(arg64);
                        var jsonString = Encoding.UTF8.GetString(base64Decoded);
                        remoteInvocationArguments = JObject.Parse(jsonString);
                    }

                    // The target must accept either the client alone or the client plus a JObject,
                    // matching these argument arrays.
                    if (remoteInvocationArguments == null)
                        executableMethodInfo.Invoke(null, new object[] { client, });
                    else
                        executableMethodInfo.Invoke(null, new object[] { client, remoteInvocationArguments });
                }

                // Waits after the invoked method returns, until disconnect or ShouldExit.
                exitEvent.WaitOne();
                remoteRawInputHandler?.Dispose();
            }
        }

        /// <summary>
        /// Returns the text after the first case-insensitive "name=" prefix, or null if none
        /// matches; e.g. for name "Opt", "opt=abc" yields Substring(4) = "abc".
        /// </summary>
        private string GetArgumentValue(string[] arguments, string argumentName)
        {
            var argument = arguments.FirstOrDefault(arg => arg.StartsWith($"{argumentName}=", StringComparison.InvariantCultureIgnoreCase));
            return argument?.Substring(argumentName.Length + 1);
        }
    }
}
