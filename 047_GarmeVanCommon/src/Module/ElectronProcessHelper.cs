/*
 * Builds the command line and ProcessStartInfo for launching an Electron executable against a
 * script or application path. Callers set properties and then read Arguments or StartInfo, or call
 * CreateProcess. Each read rebuilds everything from the current settings, so nothing is cached.
 * When inspection or an automatic remote-debugging port is requested, building the arguments
 * reserves a port in a process-wide static set. This class never releases those ports, so every
 * rebuild reserves another one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;


namespace GarmeVan.Common.Module
{
    public class ElectronProcessHelper
    {
        private string  _electronFilePath, _workingDir, _logFilePath, _additionalArguments, _scriptOrApplicationPath;
        private readonly IList<string> _additionalElectronArguments, _preloadModules;
        /// <summary>
        /// _addDefaultPreload starts as true, so a preload.js switch is added unless it is turned
        /// off.
        /// </summary>
        private bool    _isDebugging, _isBreakDebugging, _electronSandbox, _redirectStandardError, _redirectStandardOutput, _addDefaultPreload = true;
        private int     _remoteDebuggingPort;
        
        public ElectronProcessHelper(string scriptOrApplicationPath)
        {
            // An empty string is rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(scriptOrApplicationPath)) throw new ArgumentNullException("scriptOrApplicationPath");
            _additionalElectronArguments = new List<string>();
            _preloadModules              = new List<string>();
            ScriptOrApplicationPath      = scriptOrApplicationPath;
            RedirectStandardError        = true;
            RedirectStandardOutput       = true;
        }

        /// <summary>
        /// Port numbers handed out so far across all instances; the set is also the lock that
        /// serializes reservations.
        /// </summary>
        private static readonly HashSet<int> InstanceCounter = new HashSet<int>();

        /// <summary>
        /// A nonzero quantityOfInstances that is not yet reserved is claimed and returned
        /// unchanged. Otherwise the scan starts at startingPort and skips reserved ports and ports
        /// with a listener. Example: if 9229 is reserved and another process listens on 9230, the
        /// call returns 9231 and reserves it. Both callers here pass 0.
        /// </summary>
        private static int GetNextAvailablePort(int quantityOfInstances, int startingPort)
        {
            lock (InstanceCounter)
            {
                if (quantityOfInstances != 0 && InstanceCounter.Add(quantityOfInstances))
                {
                    return quantityOfInstances;
                }

                var port = startingPort;
                while (InstanceCounter.Contains(port) || !IsPortFree(port))
                {
                    port++;
                }
                InstanceCounter.Add(port);
                return port;
            }
        }

        /// <summary>Returns false if an active TCP listener uses the port.</summary>
        /// <param name="portNumber"></param>
        /// <returns>Boolean</returns>
        private static bool IsPortFree(int portNumber)
        {
            // Only listening endpoints are compared, regardless of their local address.
            var tcpListenerInfo = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            foreach (var endpoint in tcpListenerInfo)
            {
                if (endpoint.Port == portNumber)
                    return false;
            }
            return true;
        }

        public string ElectronFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_electronFilePath))
                {
                    // Without an explicit path, the default is Electron\electron.exe in the entry
                    // assembly's folder.
                    return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"Electron\electron.exe");
                }
                else
                {
                    return _electronFilePath;
                }
            }
            set { _electronFilePath = value; }
        }


        public string WorkingDir
        {
            // The fallback is read each time, so a later change to Environment.CurrentDirectory
            // changes the resolved paths.
            get { return string.IsNullOrEmpty(_workingDir) ? Environment.CurrentDirectory : _workingDir; }
            set { _workingDir = value; }
        }

        public string LogFilePath
        {
            get { return _logFilePath; }
            set { _logFilePath = value; }
        }

        public IList<string> AdditionalElectronArguments => _additionalElectronArguments;

        public IList<string> PreloadModules => _preloadModules;

        public string AdditionalArguments
        {
            get { return _additionalArguments; }
            set { _additionalArguments = value; }
        }

        public string ScriptOrApplicationPath
        {
            get { return _scriptOrApplicationPath; }
            set { _scriptOrApplicationPath = value; }
        }

        public bool AllowInspect
        {
            get { return _isDebugging; }
            set { _isDebugging = value; }
        }

        public bool BreakInspect
        {
            get { return _isBreakDebugging; }
            set { _isBreakDebugging = value; }
        }

        public int RemoteDebuggingPort
        {
            get { return _remoteDebuggingPort; }
            set { _remoteDebuggingPort = value; }
        }

        public bool EnableMixedSandbox
        {
            get { return _electronSandbox; }
            set { _electronSandbox = value; }
        }

        public bool RedirectStandardError
        {
            get { return _redirectStandardError; }
            set { _redirectStandardError = value; }
        }

        public bool RedirectStandardOutput
        {
            get { return _redirectStandardOutput; }
            set { _redirectStandardOutput = value; }
        }

        public bool AddDefaultPreloadScript
        {
            get { return _addDefaultPreload; }
            set { _addDefaultPreload = value; }

        }
        public Process CreateProcess()
        {
            var process = new Process();
            process.StartInfo = StartInfo;
            return process;
        }

        public ProcessStartInfo StartInfo
        {
            get
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = ElectronFilePath;
                startInfo.Arguments = Arguments;
                startInfo.WorkingDirectory = WorkingDir;
                // Must be false for the standard output and error streams to be redirected.
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = RedirectStandardError;
                startInfo.RedirectStandardOutput = RedirectStandardOutput;
                return startInfo;
            }
        }

        /// <summary>
        /// The order is: extra Electron switches, preloads, sandbox, inspect, remote debugging, the
        /// script path, logging, and then AdditionalArguments. Example: with defaults, WorkingDir
        /// C:\w and script app.js, the result is --preload "C:\w\preload.js" "app.js".
        /// </summary>
        public string Arguments
        {
            get
            {
                string electronFileExe = null;
                var arguments = new StringBuilder();
                // Entries go in verbatim and unquoted; an empty entry makes AppendArgument throw.
                foreach (var additionalElectronArgument in AdditionalElectronArguments)
                {
                    electronFileExe = additionalElectronArgument;
                    AppendArgument(arguments, electronFileExe);
                }
                foreach (var module in PreloadModules)
                {
                    AppendArgument(arguments, "--preload \"" + module + "\"");
                }
                if (AddDefaultPreloadScript)
                {
                    AppendArgument(arguments, "--preload \"" + Path.Combine(WorkingDir, "preload.js") + "\"");
                }
                if (EnableMixedSandbox)
                {
                    AppendArgument(arguments, "--enable-sandbox");
                }
                if (AllowInspect)
                {
                    var format = BreakInspect ? "--inspect-brk" : "--inspect";
                    // Every read of Arguments with inspection enabled reserves a fresh port,
                    // scanning up from 9229.
                    var port = GetNextAvailablePort(0, 9229);
                    AppendArgument(arguments, string.Format("{0}={1}", format, port));
                }
                if (RemoteDebuggingPort != 0)
                {
                    // 0 adds no switch, -1 reserves a port scanning up from 8081, and any other
                    // value is used as given.
                    var port = RemoteDebuggingPort == -1 ? GetNextAvailablePort(0, 8081) : RemoteDebuggingPort;
                    AppendArgument(arguments, string.Format("--remote-debugging-port={0}", port));
                }

                var path = ScriptOrApplicationPath;
                // Only a "./" prefix is resolved. For example, WorkingDir C:\app with "./main.js"
                // gives C:\app\./main.js, because Path.Combine does not normalize the path.
                if (path.StartsWith(@"./"))
                {
                    path = Path.Combine(WorkingDir, path);
                }
                
                AppendArgument(arguments, $"\"{path}\"");
                if (!string.IsNullOrEmpty(LogFilePath))
                {
                    AppendArgument(arguments, "-l");
                    // Forward slashes become backslashes before the path is quoted.
                    AppendArgument(arguments, "--log-file=\"" + LogFilePath.Replace("/", @"\") + "\"");
                }

                if (!string.IsNullOrEmpty(AdditionalArguments))
                {
                    // Appended as one raw string, so the caller does any quoting.
                    AppendArgument(arguments, AdditionalArguments);
                }

                return arguments.ToString();
            }
        }

        private void AppendArgument(StringBuilder arguments, string argument)
        {
            // Separates entries with a single space and never adds one at the start.
            if (string.IsNullOrEmpty(argument)) throw new ArgumentException("argument has no value", "argument");

            if (arguments.Length > 0)
                arguments.Append(' ');
            arguments.Append(argument);
        }


    }
}
