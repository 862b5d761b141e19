/*
 * Kills the running processes that belong to a given UWP package. The package name is resolved to
 * a family name, and packaged processes are matched when any of their apps has that family name.
 * Each match is killed by process id, and a failure on one process is skipped so the rest are
 * still tried.
 */
using System.Diagnostics;
using System.Linq;
using Windows.System;
using Windows.System.Diagnostics;

namespace GarmeVan.Uwp
{
    public class UwpPackageTerminator
    {
        /// <summary>Marks a process block rule that names a UWP package instead of a path.</summary>
        public const string UwpProcessBlockRulePrefix = "uwp:";

        public static bool TerminatePackage(string packageName)
        {
            var terminated = false;
            foreach (var processDiagnosticInfo in GetProcessDiagnosticInfosForPackage(packageName))
            {
                try
                {
                    using (var process = Process.GetProcessById((int)processDiagnosticInfo.ProcessId))
                    {
                        process.Kill();
                    }

                    // Set only after a successful Kill, so the result is true if at least one
                    // process was killed and false if none matched or every kill failed.
                    terminated = true;
                }
                catch
                {
                    // skip this process and try the next
                }
            }

            return terminated;
        }

        private static ProcessDiagnosticInfo[] GetProcessDiagnosticInfosForPackage(string packageName)
        {
            var packageFamilyName = NativeUWPMethods.ResolvePackageFamilyName(packageName);
            return ProcessDiagnosticInfo.GetForProcesses().Where(
                    processDiagnosticInfo => processDiagnosticInfo.IsPackaged &&
                                             processDiagnosticInfo
                                                 .GetAppDiagnosticInfos()
                                                 .Any(appDiagnosticInfo =>
                                                     appDiagnosticInfo.AppInfo.PackageFamilyName ==
                                                     packageFamilyName)
                )
                .ToArray();
        }
    }
}
