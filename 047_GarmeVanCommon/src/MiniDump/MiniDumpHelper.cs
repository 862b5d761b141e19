/*
 * Writes Windows memory dumps through DbgHelp's MiniDumpWriteDump with full memory: for one
 * process, for every process matching given names along with a text summary, or for the current
 * exception context. MiniDumpException writes only inside the common application data
 * GarmeVan\Logging folder, checked by GetExceptionDumpFilePath. The
 * HandleUnhandledApplicationExceptions methods hook AppDomain and Windows Forms crash events; on a
 * crash they report the exception and, if dumps are allowed, ask an IGarmeVanServiceMiniDump to
 * dump the faulting thread's context.
 */
using NativeWin32;
using GarmeVan.Common.Processes;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Vanara.PInvoke;
using static Vanara.PInvoke.DbgHelp;

namespace GarmeVan.Common.MiniDump
{
    public class MiniDumpHelper
    {

        /// <summary>
        /// Creates or overwrites filePath, then dumps the whole memory of the process into it while
        /// the stream is still open; if reading process.Handle throws, the file has already been
        /// created.
        /// </summary>
        public static void MiniDumpToFile(Process process, string filePath)
        {
            using (var fs = File.Create(filePath))
            {
                DbgHelp.MiniDumpWriteDump((HPROCESS)process.Handle, (uint)process.Id, (HFILE)fs.SafeFileHandle.DangerousGetHandle(), DbgHelp.MINIDUMP_TYPE.MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public static System.Threading.Tasks.Task CreateFullGarmeVanProcessDump()
        {
            // Runs on the thread pool. If no process named GarmeVan exists, First throws and the
            // returned task faults. The two tools run one after the other, so the task completes
            // only after both have exited.
            return System.Threading.Tasks.Task.Run(() =>
            {
                int processId = Process.GetProcessesByName("GarmeVan").First().Id;
                using (Process process = Process.Start(@"C:\Program Files\GarmeVan\GarmeVanProcessDump.exe", $"-p {processId}"))
                {
                    process.WaitForExit();
                }

                // %ALLUSERSPROFILE%\GarmeVan\Tools\procdump64.exe -accepteula -ma <GarmeVan's process id>
                using (Process process = Process.Start(@"C:\ProgramData\GarmeVan\Tools\procdump64.exe", $"-accepteula -ma {processId}"))
                {
                    process.WaitForExit();
                }
            });

        }


        public static void MiniDumpException(string dumpDirectory, string fileName, uint threadId, IntPtr exceptionPointers, uint processId, IntPtr processHandle)
        {
            // dumpPath could be "%ALLUSERSPROFILE%\GarmeVan\Logging"

            string dumpFilePath = GetExceptionDumpFilePath(dumpDirectory, fileName);

            Directory.CreateDirectory(dumpDirectory);

            using (FileStream fs = new FileStream(dumpFilePath, FileMode.Create))
            {

                // ClientPointers = true tells DbgHelp that exceptionPointers is an address inside
                // the dumped process rather than the writing one, which is needed when another
                // process writes the dump.
                var md = new MINIDUMP_EXCEPTION_INFORMATION() { ThreadId = threadId, ExceptionPointers = exceptionPointers, ClientPointers = true };

                // the caller's handle is its own pseudo handle: open the process by its id here
                using (var process = Process.GetProcessById((int)processId))
                    DbgHelp.MiniDumpWriteDump((HPROCESS)process.Handle, processId, (HFILE)fs.SafeFileHandle.DangerousGetHandle(), DbgHelp.MINIDUMP_TYPE.MiniDumpWithFullMemory, ref md, IntPtr.Zero, IntPtr.Zero);
            }
        }


        private static string GetExceptionDumpFilePath(string dumpDirectory, string fileName)
        {
            // Both paths are made absolute and stripped of trailing separators, then compared
            // case-insensitively. With base C:\ProgramData\GarmeVan\Logging, the directory
            // ...\Logging\Sub passes, but ...\LoggingX fails because the prefix test appends a
            // separator. A relative input is first resolved against the current directory.
            string baseDirectory = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Logging")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string directory = Path.GetFullPath(dumpDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (!directory.Equals(baseDirectory, StringComparison.OrdinalIgnoreCase) &&
                !directory.StartsWith(baseDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The dump directory must be located in the logging folder.", nameof(dumpDirectory));

            // GetFileName("a\\b.dmp") returns "b.dmp", which differs from the input, so any
            // directory part is refused; "." and ".." come back unchanged from GetFileName, so
            // they are rejected explicitly.
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." || Path.GetFileName(fileName) != fileName)
                throw new ArgumentException("The dump file name must not contain a path.", nameof(fileName));

            return Path.Combine(directory, fileName);
        }


        /// <summary>
        /// Empties the directory by deleting it recursively, spinning until Directory.Exists
        /// reports it gone, then recreating it. If any step throws, the method only makes sure the
        /// directory exists, so older files may remain.
        /// </summary>
        private static void CreateDumpDirectory(string dumpDirectory)
        {
            try
            {
                if (Directory.Exists(dumpDirectory))
                    Directory.Delete(dumpDirectory, true);

                while (Directory.Exists(dumpDirectory))
                { }

                Directory.CreateDirectory(dumpDirectory);
            }
            catch
            {
                if (!Directory.Exists(dumpDirectory))
                    Directory.CreateDirectory(dumpDirectory);
            }
        }


        public static void MiniDumpProcesses(string dumpDirectory, string dumpSummaryFileName, params string[] processNames)
        {
            StringWriter summary;

            CreateDumpDirectory(dumpDirectory);

            // Every process whose name matches any entry is dumped; if a name is listed twice, its
            // processes are dumped twice to the same file name, and the later dump overwrites the
            // earlier.
            var processes = processNames.SelectMany(Process.GetProcessesByName).ToArray();

            using (summary = new StringWriter())
            {
                summary.WriteLine($"Date / Time: {DateTime.Now}");
                summary.WriteLine($"UTC:         {DateTime.UtcNow}");
                summary.WriteLine();
                summary.WriteLine($"Dumped process(es):");
                if (processes.Length == 0)
                    summary.WriteLine($"- no process");

                foreach (var process in processes)
                {
                    summary.WriteLine();

                    try
                    {
                        // A process with a different bitness from this one is skipped after its
                        // blank separator line is written; the finally block still disposes it.
                        if ((NativeMethods.Is64Bit(process)) != Environment.Is64BitProcess)
                            continue;

                        summary.WriteLine($"- Image:       {process.ProcessName}");
                        summary.WriteLine($"  Process ID:  {process.Id}");
                        summary.WriteLine($"  Command-line:{ProcessEx.GetCommandLine(process)}");

                        // Example: a process named notepad with id 4242 gives notepad_4242.dmp in
                        // dumpDirectory.
                        string dumpFileName = $"{process.ProcessName}_{process.Id}.dmp";
                        string dumpFilePath = Path.Combine(dumpDirectory, dumpFileName);

                        summary.WriteLine($"  Dump file name:  {dumpFileName}");
                        summary.WriteLine($"  Dump file path:  {dumpFilePath}");

                        MiniDumpToFile(process, dumpFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one process is recorded under its entry, and the loop
                        // continues with the next process.
                        summary.WriteLine($"  Exception:   {ex}");
                    }
                    finally
                    {
                        process.Dispose();
                    }
                }

                // The summary is written only after every dump has been attempted, so it lists
                // each outcome.
                File.WriteAllText(Path.Combine(dumpDirectory, dumpSummaryFileName), summary.ToString());
            }
        }

        /// <summary>
        /// The permission and service callbacks are evaluated only at crash time, so their values
        /// can change after registration. SetUnhandledExceptionMode is accepted only before the
        /// first window is created, so this call must happen early in startup.
        /// </summary>
        public static void HandleUnhandledApplicationExceptions(Func<bool> getAllowToCreateProcessDumps, Func<Contracts.Service.IGarmeVanServiceMiniDump> getGarmeVanServiceMiniDump, Action<string> onDumpCreated, Action<Exception> onUnhandledException)
        {
            void HandleException(Exception exception)
            {
                // log exception (must not throw)
                try { onUnhandledException?.Invoke(exception); } catch { }

                try
                {
                    // A null permission callback counts as false, so no dump is made.
                    if (!(getAllowToCreateProcessDumps?.Invoke() ?? false))
                        return;

                    Contracts.Service.IGarmeVanServiceMiniDump garmeVanServiceMiniDump = getGarmeVanServiceMiniDump?.Invoke();
                    if (garmeVanServiceMiniDump is null)
                        return;

                    var dumpDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Logging");
                    // The entry assembly name plus the local time to the millisecond; two crashes
                    // in the same millisecond produce the same name, and the later one overwrites
                    // the earlier.
                    var fileName = Assembly.GetEntryAssembly().GetName().Name + ".dmp_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".txt";
                    // The exception pointers and thread id are read while the exception is still
                    // being handled on this thread; the service uses them to record the faulting
                    // context.
                    var exceptionPointers = System.Runtime.InteropServices.Marshal.GetExceptionPointers();
                    var threadId = Kernel32.GetCurrentThreadId();
                    var processHandle = Kernel32.GetCurrentProcess();
                    var processId = Kernel32.GetCurrentProcessId();

                    garmeVanServiceMiniDump.MiniDumpException(dumpDirectory, fileName, threadId, exceptionPointers, processId, processHandle.DangerousGetHandle());
                    // Runs only if the service call returns normally; any failure in this block is
                    // swallowed so the crash handler itself never throws.
                    onDumpCreated?.Invoke(Path.Combine(dumpDirectory, fileName));
                }
                catch { }
            }

            void AppDomain_UnhandledException(object sma, UnhandledExceptionEventArgs se)
            {
                // Non-terminating exceptions are ignored. The handler unsubscribes itself before
                // dumping, so a second terminating exception cannot start another dump.
                if (!se.IsTerminating)
                    return;

                AppDomain.CurrentDomain.UnhandledException -= AppDomain_UnhandledException;
                HandleException((Exception)se.ExceptionObject);
            }

            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

            // UI-thread exceptions arrive here because of CatchException mode; after handling, all
            // message loops are asked to close.
            System.Windows.Forms.Application.ThreadException += (sma, se) =>
            {
                HandleException(se.Exception);
                System.Windows.Forms.Application.Exit();
            };

            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
        }

        public static void WriteEventLogEntry(Exception e)
        {
            // log exception to event log (must not throw)
            try
            {
                // Writes the message and stack trace to the Application log under the source
                // GarmeVan; any failure, such as a missing source or missing rights, is swallowed.
                using (System.Diagnostics.EventLog evtLog = new System.Diagnostics.EventLog("Application"))
                {
                    evtLog.Source = "GarmeVan";
                    evtLog.WriteEntry(e.Message + " -- " + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same registration as the callback overload, except the dump service is reached through a
        /// named-pipe JSON-RPC client opened only when a crash occurs.
        /// </summary>
        public static void HandleUnhandledApplicationExceptionsByCreatingMiniDump(Func<bool> getAllowToCreateProcessDumps, Action<string> onDumpCreated, Action<Exception> onUnhandledException)
        {

            void HandleException(Exception exception)
            {
                // log exception (must not throw)
                try { onUnhandledException?.Invoke(exception); } catch { }

                try
                {

                    if (!(getAllowToCreateProcessDumps?.Invoke() ?? false))
                        return;

                    using (JsonRPC.MessageClient messageClient = JsonRPC.Windows.NetPipes.NetPipeClient.MessageClient(Module.MessageServerNames.Service, nameof(MiniDumpHelper)))
                    {
                        // If Start returns false, the handler returns without a dump; the using
                        // block still disposes the client.
                        if (!messageClient.Start(int.MaxValue, true))
                            return;

                        // The proxy is used only inside the using block, so the dump request
                        // finishes before the client is disposed.
                        Contracts.Service.IGarmeVanServiceMiniDump garmeVanServiceMiniDump = messageClient.GetProxy<Contracts.Service.IGarmeVanServiceMiniDump>((string)null);

                        string dumpDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Logging");
                        string fileName = Assembly.GetEntryAssembly().GetName().Name + ".dmp_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".txt";

                        IntPtr exceptionPointers = System.Runtime.InteropServices.Marshal.GetExceptionPointers();
                        uint threadId = Kernel32.GetCurrentThreadId();
                        HPROCESS processHandle = Kernel32.GetCurrentProcess();
                        uint processId = Kernel32.GetCurrentProcessId();

                        garmeVanServiceMiniDump.MiniDumpException(dumpDirectory, fileName, threadId, exceptionPointers, processId, processHandle.DangerousGetHandle());
                        onDumpCreated?.Invoke(Path.Combine(dumpDirectory, fileName));
                    }

                }
                catch { }
            }

            void AppDomain_UnhandledException(object sma, UnhandledExceptionEventArgs se)
            {
                if (!se.IsTerminating)
                    return;

                AppDomain.CurrentDomain.UnhandledException -= AppDomain_UnhandledException;
                HandleException((Exception)se.ExceptionObject);
            }

            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

            System.Windows.Forms.Application.ThreadException += (sma, se) =>
            {
                HandleException(se.Exception);
                System.Windows.Forms.Application.Exit();
            };

            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
        }

        /// <summary>
        /// Wraps the fixed values in lambdas, so this overload shares the crash handling of the
        /// callback overload.
        /// </summary>
        public static void HandleUnhandledApplicationExceptions(bool allowToCreateProcessDumps, Contracts.Service.IGarmeVanServiceMiniDump garmeVanServiceMiniDump, Action<string> onDumpCreated, Action<Exception> onUnhandledException) =>
            HandleUnhandledApplicationExceptions(() => allowToCreateProcessDumps, () => garmeVanServiceMiniDump, onDumpCreated, onUnhandledException);
    }
}
