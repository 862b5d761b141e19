/*
 * Decides whether the current process is the earliest-started live process with its own name, or
 * whether no process with a given name exists. Each process list is wrapped with ToMultiDisposable
 * and disposed once the check is done.
 */
using System;
using System.Diagnostics;
using System.Linq;

using GarmeVan.Common.Processes;

namespace GarmeVan.Common.Module {
  public static class SingleApplicationController {
    public const string GarmeVanShell = @"GarmeVan.Shell";

    public static bool SelfIsFirstInstance() {
      using (var current = Process.GetCurrentProcess()) {
        var processes = Process.GetProcessesByName(current.ProcessName).ToMultiDisposable();
        try {
          var firstProcess = processes
                               .Select(a => {
                                 var HasExited = true;
                                 DateTime? StartTime = null;

                                 try {
                                   HasExited = ProcessEx.CheckHasExited(a, true);

                                   if (!HasExited)
                                     StartTime = a.StartTime;
                                 } catch {
                                   // Any exception while checking a process or reading its
                                   // StartTime marks it as exited, so the Where clause drops it.
                                   HasExited = true;
                                 }

                                 return new { Process = a, StartTime, HasExited };
                               })
                               .Where(a => !a.HasExited)
                               .OrderBy(a => a.StartTime)
                               .FirstOrDefault();

          // Reached when every match was dropped, including the current process, so the caller is
          // then treated as first.
          if (firstProcess == null)
            return true;

          // The earliest StartTime wins. OrderBy is stable, so processes with equal start times
          // keep their enumeration order.
          return firstProcess.Process.Id == current.Id;
        } finally {
          processes.Dispose();
        }
      }
    }

    public static bool OtherProcessNotStarted(string processName) {
      using var process = Process.GetProcessesByName(processName).ToMultiDisposable();
      // True only when no process with that exact name is found.
      return process.Length == 0;
    }
  }
}
