/*
 * Routes process operations through an injected IGarmeVanServiceProcesses object by passing each
 * Process's ID as a uint. When starting a process or listing child processes, it turns the
 * returned IDs back into Process objects. A single shared instance is created lazily under a lock,
 * so the service object given on the first GetInstance call is the one used by every later caller.
 * The helper relays new-process notifications, staying subscribed to the underlying event only
 * while it has at least one handler of its own. An implicit conversion wraps the helper in
 * ProcessHelpers.
 */
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarmeVan.Watchdog
{
    public class ServiceProcessHelper : IProcessHelper, IProcessHelperLifetimeLink, IProcessHelperHasExited, IProcessHelperTerminate, IProcessHelperRegisterOnExited, IProcessHelperNewProcessDetected, IProcessHelperFindChildProcesses, IProcessHelperStartElevatedProcess, IProcessHelperGetModulePath
    {
        /// <summary>
        /// Set by the first GetInstance call and returned to every later caller.
        /// </summary>
        private static ServiceProcessHelper _instance;

        private readonly IGarmeVanServiceProcesses _serviceProcesses;

        private NewProcessDetectedEventHandler _newProcessDetected;

        private ServiceProcessHelper(IGarmeVanServiceProcesses serviceProcesses)
        {
            _serviceProcesses = serviceProcesses;
        }

        public static ServiceProcessHelper GetInstance(IGarmeVanServiceProcesses serviceProcesses)
        {
            lock (typeof(ServiceProcessHelper))
            {
                // Once _instance exists, the serviceProcesses argument of later calls is ignored.
                return _instance ?? (_instance = new ServiceProcessHelper(serviceProcesses));
            }
        }

        public Process StartElevatedProcess(StartElevatedProcessData data)
        {
            // The service returns a uint ID, which is cast to int for GetProcessById. That call
            // throws if no process with that ID is running any more.
            return Process.GetProcessById((int)_serviceProcesses.StartElevatedProcess(data));
        }

        public void Terminate(Process process)
        {
            _serviceProcesses.Terminate((uint)process.Id);
        }

        public bool HasExited(Process process)
        {
            return _serviceProcesses.HasExited((uint)process.Id);
        }

        public void RegisterOnExited(Process process, Action callback, bool checkHasExited)
        {
            _serviceProcesses.RegisterOnExited((uint)process.Id, callback);
        }

        public string GetModulePath(Process process)
        {
            try
            {
                // A null process gives null, and so does any exception raised by reading Id or by
                // the service, so callers cannot tell these cases apart.
                if (process == null)
                {
                    return null;
                }

                return GetModulePath((uint)process.Id);
            }
            catch
            {
                return null;
            }
        }

        public string GetModulePath(uint processId)
        {
            try
            {
                // Failures inside the service are turned into a null result rather than an
                // exception.
                return _serviceProcesses.GetModulePath(processId);
            }
            catch
            {
                return null;
            }
        }

        public Process[] FindChildProcesses(uint parentPid)
        {
            var result = new List<Process>();
            var childProcessIds = _serviceProcesses.FindChildProcesses(parentPid);

            foreach (var childProcessId in childProcessIds)
            {
                try
                {
                    // An ID whose process cannot be opened, for example because it exited after
                    // being listed, is skipped. The returned array can therefore be shorter than
                    // the ID list.
                    result.Add(Process.GetProcessById((int)childProcessId));
                }
                catch
                {
                    continue;
                }
            }

            return result.ToArray();
        }

        public IDisposable LinkLifeTime(Process process)
        {
            return _serviceProcesses.LinkProcessLifeTime((uint)process.Id, 0);
        }

        public event NewProcessDetectedEventHandler NewProcessDetected
        {
            add
            {
                // Both accessors run under the same lock, so the helper subscribes to the service
                // event only when the first handler is added and unsubscribes only when the last
                // one is removed. For example, two adds followed by two removes produce one
                // subscribe and one unsubscribe.
                lock (this)
                {
                    if (_newProcessDetected == null)
                    {
                        _serviceProcesses.NewProcessDetected += ServiceProcessesNewProcessDetected;
                    }

                    _newProcessDetected += value;
                }
            }

            remove
            {
                lock (this)
                {
                    _newProcessDetected -= value;
                    if (_newProcessDetected == null)
                    {
                        _serviceProcesses.NewProcessDetected -= ServiceProcessesNewProcessDetected;
                    }
                }
            }
        }

        private void ServiceProcessesNewProcessDetected(ProcessInfo processInfo)
        {
            // Copying the delegate to a local first means a remove that runs between the null
            // check and the call cannot leave a null delegate to invoke.
            var handler = _newProcessDetected;

            if (handler == null)
            {
                return;
            }

            handler(processInfo);
        }

        public static implicit operator ProcessHelpers(ServiceProcessHelper processHelper)
        {
            return new ProcessHelpers(processHelper);
        }
    }
}
