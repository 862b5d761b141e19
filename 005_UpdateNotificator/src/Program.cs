/*
 * Waits up to two minutes for the first GarmeVan.Shell process to exit, kills it if waiting
 * throws, then logs off all active sessions in release builds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UpdateNotificator
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            WaitForShellExit();
        }

        private static void WaitForShellExit()
        {
            try
            {
                var process = Process.GetProcessesByName("GarmeVan.Shell").FirstOrDefault();

                // Null when no such process runs, so the wait is skipped; after the 120000 ms
                // timeout execution continues as if it had exited.
                process?.WaitForExit(120000);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(UpdateNotificator)}: Waiting failed: {ex}");

                TerminateShellProcess();
            }

            LogoutAllUsers();
        }

        /// <summary>
        /// Calls are compiled in only when RELEASE is defined.
        /// </summary>
        [Conditional("RELEASE")]
        private static void LogoutAllUsers()
        {
            NativeWin32.LogoutAllUsers();

            // Four passes in all, 10 seconds apart, so sessions active in later passes are also
            // logged off.
            for (var i = 0; i < 3; i++)
            {
                Thread.Sleep(10000);

                NativeWin32.LogoutAllUsers();
            }
        }

        private static void TerminateShellProcess()
        {
            try
            {
                var process = Process.GetProcessesByName("GarmeVan.Shell").FirstOrDefault();

                process?.Kill();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(UpdateNotificator)}: Terminating failed: {ex}");
            }
        }
    }
}
