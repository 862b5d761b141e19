using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Processes;
using NativeWin32;

namespace GarmeVan.Watchdog
{
    /// <summary>
    /// Process work done by this process itself (no service): the helper every watchdog uses unless
    /// another one, e.g. <see cref="ServiceProcessHelper"/>, is assigned.
    /// </summary>
    public class DefaultProcessHelper : IProcessHelper
    {
        public static readonly DefaultProcessHelper Instance = new DefaultProcessHelper();

        private readonly object syncRoot = new object();
        private NewProcessDetectedEventHandler newProcessDetected;

        // Without the service there is no elevated start; the watchdog reports that itself.
        public Process StartElevatedProcess(StartElevatedProcessData data)
        {
            return null;
        }

        public void Terminate(Process process)
        {
            process.Kill();
        }

        public bool HasExited(Process process)
        {
            try
            {
                return process.CheckHasExited();
            }
            catch (Exception e) when (e.GetBaseException() is DllNotFoundException || e.GetBaseException() is EntryPointNotFoundException)
            {
                // kernel32 is absent (not Windows): the Process object answers.
                return process.HasExited;
            }
        }

        public void RegisterOnExited(Process process, Action callback, bool checkHasExited)
        {
            process.RegisterOnExited(callback, checkHasExited);
        }

        public string GetModulePath(Process process)
        {
            try
            {
                return process?.MainModule.FileName;
            }
            catch
            {
                return process == null ? null : GetModulePath((uint)process.Id);
            }
        }

        public string GetModulePath(uint processId)
        {
            try
            {
                return NativeMethods.GetProcessPathFromProcessId(processId);
            }
            catch
            {
                return null;
            }
        }

        public Process[] FindChildProcesses(uint parentPid)
        {
            var result = new List<Process>();
            using (var searcher = new ManagementObjectSearcher($"SELECT ProcessId FROM Win32_Process WHERE ParentProcessId = {parentPid}"))
            {
                foreach (ManagementBaseObject child in searcher.Get())
                {
                    try
                    {
                        result.Add(Process.GetProcessById((int)(uint)child["ProcessId"]));
                    }
                    catch
                    {
                        // already gone
                    }
                }
            }

            return result.ToArray();
        }

        public IDisposable LinkLifeTime(Process process)
        {
            return new ChildProcessJob(process);
        }

        public event NewProcessDetectedEventHandler NewProcessDetected
        {
            add
            {
                lock (syncRoot)
                {
                    if (newProcessDetected == null)
                    {
                        ProcessCreationWatcher.Default.NewProcessDetected += OnProcessCreated;
                    }

                    newProcessDetected += value;
                }
            }

            remove
            {
                lock (syncRoot)
                {
                    newProcessDetected -= value;
                    if (newProcessDetected == null)
                    {
                        ProcessCreationWatcher.Default.NewProcessDetected -= OnProcessCreated;
                    }
                }
            }
        }

        private void OnProcessCreated(ManagementBaseObject win32Process)
        {
            var processInfo = new ProcessInfo(
                (uint)win32Process["ProcessId"],
                (uint)win32Process["ParentProcessId"],
                (string)win32Process["Name"],
                (string)win32Process["ExecutablePath"]);

            newProcessDetected?.Invoke(processInfo);
        }
    }
}
