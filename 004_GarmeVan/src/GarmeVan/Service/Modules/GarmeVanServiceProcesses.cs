using System;
using System.Diagnostics;
using System.Linq;
using JsonRPC;
using JsonRPC.Windows.NetPipes.Authorization;
using NativeWin32;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Processes;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceProcesses : IGarmeVanServiceProcesses, IProcessInfoResolver
    {
        private readonly IGarmeVanServiceLogger _logger;

        private readonly IProcessCreationWatcher _processCreationWatcher = ProcessCreationWatcher.Default;

        public GarmeVanServiceProcesses(IGarmeVanServiceLogger logger)
        {
            _logger = logger;

            _processCreationWatcher.NewProcessDetected += RaiseNewProcessDetected;
        }

        private void RaiseNewProcessDetected(System.Management.ManagementBaseObject e)
        {
            var processId = (uint)e.Properties["ProcessId"].Value;
            var parentProcessId = (uint)e.Properties["ParentProcessId"].Value;
            var executablePath = (string)e.Properties["ExecutablePath"].Value;
            var name = (string)e.Properties["Name"].Value;

            var processInfo = new GarmeVan.Common.Contracts.ProcessInfo(processId, parentProcessId, name, executablePath);

            NewProcessDetected?.Invoke(processInfo);
        }

        public JsonRPC.Windows.NetPipes.Authorization.ProcessInfo GetProcessInfo(uint processId)
        {
            return ClientConnectionAuthorizator.GetProcessInfoByWMI(processId);
        }


        public System.Threading.Tasks.Task WaitForProcessExitAsync(uint processId)
        {
            var process = Process.GetProcessById((int)processId);

            return ProcessEx.WaitForExitAsync(process);
        }

        public uint StartElevatedProcess(StartElevatedProcessData data)
        {
            string workingDirectory = data.WorkingDirectory ?? System.IO.Path.GetDirectoryName(data.FilePath);
            string args = data.Arguments ?? string.Empty;

            var result = (uint)0;

            string commandLine = ProcessUtils.CreateCommandLine(data.FilePath, args);
            var connectionData = ClientConnection.Current as IClientConnectionProcessIdProvider;
            if (connectionData == null)
            {
                _logger.Info($"Calculated Commandline for process '{data.FilePath}': {args}");
                result = ProcessUtils.StartProcessForActiveWinlogonSession(data.FilePath, commandLine, workingDirectory, data.Visible, data.UiAccess);
            }
            else
            {
                using (var process = Process.GetProcessById(connectionData.ProcessId))
                {
                    var sessionId = process.SessionId;
                    _logger.Info($"Starting elevated process '{data.FilePath}' with Commandline '{args}' in Session: {sessionId}");
                    result = ProcessUtils.StartProcessForWinlogonSession((uint)sessionId, data.FilePath, commandLine, workingDirectory, data.Visible, data.UiAccess);
                }
            }

            if (result != 0 && data.ChildProcess)
            {
                try
                {
                    var childProcess = Process.GetProcessById((int)result);
                    var job = new ChildProcessJob(childProcess);

                    childProcess.RegisterOnExited(() =>
                        {
                            try
                            {
                                job.Dispose();
                            }
                            catch
                            {
                                // ignored
                            }
                        }, true
                    );
                }
                catch
                {
                    // ignore
                }
            }

            return result;
        }

        public bool Terminate(uint processId)
        {
            Process process = null;
            try
            {
                process = Process.GetProcessById((int)processId);
                if (!process.CheckHasExited(true))
                {
                    process.Kill();
                }
                return true;
            }
            catch (ArgumentException)
            {
                // Process already ended / unknown process id
                return true;
            }
            catch
            {
                try
                {
                    return process == null || process.CheckHasExited(true);
                }
                catch (ArgumentException)
                {
                    // Process already ended / unknown process id
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool HasExited(uint processId)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    return process.CheckHasExited(true);
                }
            }
            catch (ArgumentException)
            {
                // Process already ended / unknown process id
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetModulePath(uint processId)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    return process?.MainModule?.FileName;
                }
            }
            catch
            {
                try
                {
                    var processInfo = ClientConnectionAuthorizator.GetProcessInfoByWMI(processId);

                    if (processInfo == null)
                    {
                        return null;
                    }

                    return processInfo.ExecutablePath.StartsWith(@"\\?\") ? processInfo.ExecutablePath.Remove(0, 4) : processInfo.ExecutablePath;
                }
                catch
                {
                    // ignored
                    return null;
                }
            }
        }

        public void RegisterOnExited(uint processId, Action callback)
        {
            Process.GetProcessById((int)processId).RegisterOnExitedEx(() => callback());
        }

        public uint[] FindProcessesByModuleName(string[] exeFilePaths)
        {
            return Process.GetProcesses().Where(process =>
                {
                    try
                    {
                        var moduleFilePath = GetFullFilePath(process.MainModule.FileName);
                        var match = exeFilePaths.Any(filePath => filePath.Equals(moduleFilePath, StringComparison.InvariantCultureIgnoreCase));
                        if (match)
                        {
                            _logger.Info($"FindProcessesByModuleName - found module {moduleFilePath}");
                        }
                        return match;
                    }
                    catch
                    {
                        return false;
                    }
                }).Select(process => { 
                    try
                    {
                        return (uint)process.Id;
                    }
                    catch
                    {
                        return 0u;
                    };
                }).Where(id => id != 0).ToArray();
        }

        public uint[] FindChildProcesses(uint parentPid)
        {
            using (var searcher = new System.Management.ManagementObjectSearcher($"SELECT * FROM Win32_Process WHERE ParentProcessId = {parentPid}"))
            {
                return searcher.Get().Cast<System.Management.ManagementObject>().Select(wmiProcess =>
                    {
                        try
                        {
                            return Process.GetProcessById(Convert.ToInt32(wmiProcess.GetPropertyValue("ProcessId")));
                        }
                        catch
                        {
                            return null;
                        }
                    }).Select(proc =>
                    {
                        try
                        {
                            return (uint)(proc?.Id ?? 0);
                        }
                        catch
                        {
                            return 0u;
                        }
                    }).Where(pid => pid != 0)
                    .ToArray();
            }
        }

        private static string GetFullFilePath(string filePath)
        {
            try
            {
                return System.IO.Path.GetFullPath(new Uri(filePath).LocalPath)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    .ToUpperInvariant();
            }
            catch
            {
                return filePath;
            }
        }

        public event NewProcessDetectedEventHandler NewProcessDetected;

        public ILifetimeLink LinkProcessLifeTime(uint childProcessId, uint parentProcessId = 0)
        {
            if (parentProcessId == 0)
            {
                var connectionData = ClientConnection.Current as IClientConnectionProcessIdProvider ?? throw new ArgumentException("Parent process id is invalid. ClientConnection is not available.");
                parentProcessId = (uint)(connectionData).ProcessId;
            }

            var lifetimeLink = new ProcessLifetimeLink();
            var parentProcess = Process.GetProcessById((int)parentProcessId);
            parentProcess.RegisterOnExitedEx(() =>
                {
                    try
                    {
                        Terminate(childProcessId);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Killing child process {childProcessId} of process {parentProcessId} failed: {ex}");
                    }
                }, lifetimeLink.CancellationToken);

            return lifetimeLink;
        }

        private sealed class ProcessLifetimeLink : RPCLifeTimeAwareInstance, ILifetimeLink
        {
            private readonly object _sync = new object();
            private System.Threading.CancellationTokenSource _cancellationTokenSource;

            public ProcessLifetimeLink(System.Threading.CancellationTokenSource cancellationTokenSource)
            {
                _cancellationTokenSource = cancellationTokenSource;
            }

            public ProcessLifetimeLink()
            {
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            }

            public System.Threading.CancellationToken CancellationToken => _cancellationTokenSource.Token;

            public override void Dispose()
            {
                base.Dispose();

                lock (_sync)
                {
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }
    }
}
