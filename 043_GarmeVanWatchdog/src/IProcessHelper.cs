/*
 * Splits process handling into one-capability interfaces, so a consumer can depend only on what it
 * uses. They cover elevated start, termination, module path by Process or numeric id, children of
 * a parent pid, exit checks, new-process notification, lifetime linking and exit callbacks.
 */
using System;
using System.Diagnostics;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Watchdog
{
    public interface IProcessHelperStartElevatedProcess
    {
        Process StartElevatedProcess(StartElevatedProcessData data);
    }

    public interface IProcessHelperTerminate
    {
        void Terminate(Process process);
    }

    public interface IProcessHelperGetModulePath
    {
        string GetModulePath(Process process);

        string GetModulePath(uint processId);
    }

    public interface IProcessHelperFindChildProcesses
    {
        Process[] FindChildProcesses(uint parentPid);
    }

    public interface IProcessHelperHasExited
    {
        bool HasExited(Process process);
    }

    public interface IProcessHelperNewProcessDetected
    {
        event NewProcessDetectedEventHandler NewProcessDetected;
    }

    public interface IProcessHelperLifetimeLink
    {
        IDisposable LinkLifeTime(Process process);
    }

    public interface IProcessHelperRegisterOnExited
    {
        void RegisterOnExited(Process process, Action callback, bool checkHasExited);
    }

    /// <summary>
    /// Adds no members of its own, so an implementer must supply every capability interface listed
    /// here, and any of them can be handed out on its own.
    /// </summary>
    public interface IProcessHelper : IProcessHelperStartElevatedProcess, IProcessHelperTerminate, IProcessHelperGetModulePath, IProcessHelperFindChildProcesses,
        IProcessHelperHasExited, IProcessHelperNewProcessDetected, IProcessHelperLifetimeLink, IProcessHelperRegisterOnExited
    {
    }
}
