/*
 * Process-management contract over RPC, keyed by uint process id. It looks up process info, module
 * paths and child processes, and finds processes by executable path. It can wait for a process to
 * exit or call back on exit, terminate a process, start an elevated one, report newly detected
 * processes, and tie a child's lifetime to a parent's.
 */
using JsonRPC;
using JsonRPC.Windows.NetPipes.Authorization;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts.Service
{
    [RPC("garmeVan.service.processes")]
    public interface IGarmeVanServiceProcesses : IProcessInfoResolver
    {
        /// <summary>
        /// Fully qualified so the return type is the NetPipes Authorization ProcessInfo.
        /// </summary>
        [RPC]
        JsonRPC.Windows.NetPipes.Authorization.ProcessInfo GetProcessInfo(uint processId);

        [RPC]
        Task WaitForProcessExitAsync(uint processId);

        [RPC]
        uint StartElevatedProcess(StartElevatedProcessData data);

        [RPC]
        bool Terminate(uint processId);

        [RPC]
        bool HasExited(uint processId);

        [RPC]
        string GetModulePath(uint processId);

        [RPC]
        void RegisterOnExited(uint processId, Action callback);

        [RPC]
        uint[] FindProcessesByModuleName(string[] exeFilePaths);

        [RPC]
        uint[] FindChildProcesses(uint parentPid);


        [RPC]
        event NewProcessDetectedEventHandler NewProcessDetected;

        /// <summary>
        /// parentProcessId is optional and defaults to 0.
        /// </summary>
        [RPC]
        ILifetimeLink LinkProcessLifeTime(uint childProcessId, uint parentProcessId = 0);

    }
}
