/*
 * Samples system-wide physical memory and page file usage together with the memory, GDI and user
 * handle counts of a fixed set of GarmeVan processes, logs them with changes since the previous
 * print, and restarts the runtime when a threshold is crossed. A timer raises CheckState, which
 * builds a fresh snapshot through the Values getter, optionally prints it, then runs the page
 * file, system memory and GarmeVan memory checks in that order. The first check that fails
 * triggers _runtime.Restart. Thresholds are fractions compared against used/total ratios, and a
 * threshold of 0 disables its check. _locker serializes the timer settings, the enabled flag, and
 * printing with its _lastValues baseline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Processes;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Memory;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Memory
{
   public class MemoryWatcher : IMemoryWatcher
   {
      private readonly ILogger _logger;
      private readonly Common.Contracts.IRuntime _runtime;
      /// <summary>
      /// Its Elapsed handler calls CheckState on a thread-pool thread, so every path that touches
      /// shared state takes _locker.
      /// </summary>
      private readonly System.Timers.Timer _timer;
      private bool _enabled;
      /// <summary>
      /// Baseline for the printed change figures: null until the first print, then replaced at the
      /// end of every PrintValues call.
      /// </summary>
      private MemoryWatcherValues _lastValues;

      /// <summary>
      /// Maps raw process names to group names, so several executables add to one group; for
      /// example GarmeVanHeart and GarmeVanHost both count under "GarmeVan Heart". Names missing
      /// from the map keep their raw name.
      /// </summary>
      private readonly Dictionary<string, string> _processNames = new Dictionary<string, string> {["GarmeVan"] = "GarmeVan", ["GarmeVanLinkLayer"] = "GarmeVan", ["GarmeVanWatchdog"] = "GarmeVan Watchdog", ["GarmeVanHeart"] = "GarmeVan Heart", ["GarmeVanHost"] = "GarmeVan Heart", ["GarmeVanRuntime"] = "GarmeVan Runtime"};
      /// <summary>
      /// Raw names passed to Process.GetProcessesByName; this array, not the dictionary keys,
      /// decides which processes are sampled.
      /// </summary>
      private readonly string[] _garmeVanProcesses = {"GarmeVan", "GarmeVanRuntime", "GarmeVanLinkLayer", "GarmeVanWatchdog", "GarmeVanHeart", "GarmeVanHost"};
      private readonly object _locker = new object();

      public MemoryWatcher(ILogger logger, Common.Contracts.IRuntime runtime)
      {
         _logger = logger;
         _runtime = runtime;
         _timer = new System.Timers.Timer();
         _timer.Elapsed += (sender, e) => CheckState();
         // 60 * 60 * 1000 = 3,600,000 ms; CheckIntervalInSeconds can override it.
         _timer.Interval = 60 * 60 * 1000; // Every 60 min by default.
      }

      /// <inheritdoc />
      public void Dispose()
      {
         // Clearing the flag first makes any Elapsed callback still queued return early in
         // CheckState before the timer is disposed.
         Enabled = false;
         _timer.Dispose();
      }

      /// <inheritdoc />
      public float MaxAllowedPageFileUsageInPercent { get; set; }

      /// <inheritdoc />
      public float MaxAllowedMemoryUsageInPercent { get; set; }

      /// <inheritdoc />
      public float MaxAllowedGarmeVanMemoryUsageInPercent { get; set; }

      /// <inheritdoc />
      public bool AutoPrintValues { get; set; }

      /// <inheritdoc />
      public int CheckIntervalInSeconds
      {
         get
         {
            // Truncates to whole seconds, e.g. an interval of 1500 ms reads back as 1.
            lock (_locker)
               return (int) (_timer.Interval / 1000);
         }

         set
         {
            // Clamped to at least 1000 ms, so 0 or a negative value gives a one-second interval.
            lock (_locker)
               _timer.Interval = Math.Max(1000, value * 1000);
         }
      }

      /// <inheritdoc />
      public bool Enabled
      {
         get
         {
            lock (_locker)
               return _enabled;
         }

         set
         {
            // Returns before locking when nothing changes, so the timer is not started or stopped
            // twice; the getter takes the lock by itself.
            if (Enabled == value) return;

            lock (_locker)
            {
               _enabled = value;
               if (_enabled)
               {
                  _timer.Start();
               }
               else
               {
                  _timer.Stop();
               }
            }
         }
      }

      /// <inheritdoc />
      public Task<MemoryWatcherValues> GetValuesAsync()
      {
         // Runs the snapshot on the thread pool without _locker, because Values touches no shared
         // state.
         return Task.Run(() => Values);
      }

      /// <summary>
      /// Gets the current memory and page file usage.
      /// </summary>
      public MemoryWatcherValues Values
      {
         get
         {
            // Each call builds a new object, so snapshots never share data and can be kept as a
            // diff baseline.
            var result = new MemoryWatcherValues();
            CalculateGarmeVanProcessesValues(result);
            // The native call needs the struct's size field filled in, which the library's Default
            // instance provides.
            var memoryStatus = Kernel32.MEMORYSTATUSEX.Default;
            // If the call fails, only the GarmeVan process figures in the result are filled.
            if (Kernel32.GlobalMemoryStatusEx(ref memoryStatus))
            {
               result.PageFileUsageInBytes = (long) (memoryStatus.ullTotalPageFile - memoryStatus.ullAvailPageFile);
               result.TotalPageFileInBytes = (long) memoryStatus.ullTotalPageFile;
               // Used = total minus available, stored as a fraction: 16 GB total with 4 GB free
               // gives 12 GB and 0.75, which prints as 75%.
               result.PageFileUsageInPercent = (float) result.PageFileUsageInBytes / result.TotalPageFileInBytes;

               result.MemoryUsageInBytes = (long) (memoryStatus.ullTotalPhys - memoryStatus.ullAvailPhys);
               result.TotalMemoryInBytes = (long) memoryStatus.ullTotalPhys;
               result.MemoryUsageInPercent = (float) result.MemoryUsageInBytes / result.TotalMemoryInBytes;
            }

            return result;
         }
      }

      /// <inheritdoc />
      public void PrintCurrentValues()
      {
         // Gathers the values outside the lock, then prints under it, so this output and its
         // _lastValues update cannot interleave with a timer-driven print.
         Task.Run(() => { var values = Values; lock (_locker) PrintValues(values); });
      }

      private void CheckState()
      {
         lock (_locker)
         {
            // Checked again under the lock because Elapsed can still fire after Stop or after
            // Enabled was cleared.
            if (!_enabled) return;

            var values = Values;
            if (AutoPrintValues) PrintValues(values);

            // The || short-circuits, so only the first exceeded threshold is logged, and Restart
            // runs while _locker is still held.
            if (CheckPageFileUsage(values)
                || CheckMemoryUsage(values)
                || CheckGarmeVanUsage(values)) _runtime.Restart();
         }
      }

      /// <summary>
      /// Gets the values in <paramref name="values"/> that are relevant for GarmeVan.
      /// <para/>
      /// Those values are:
      /// <list type="bullet">
      /// <item>The memory that GarmeVan needs.</item>
      /// <item>The GDI handles ("Graphics Device Interface", Source: https://ss64.com/nt/syntax-gdi.html)</item>
      /// <item>The user handles (look it up if you are interested. I couldn't find anything.)</item>
      /// </list>
      /// </summary>
      private void CalculateGarmeVanProcessesValues(MemoryWatcherValues values)
      {
         // 1. Get all garmeVan processes.
         // 2. Type them correctly (especially LinkLayer and Windowless).
         // 3. Summarize the values.
         string name;
         // Each name can match several running instances. The combined result is disposed when the
         // method returns.
         using var processes = _garmeVanProcesses.SelectMany(Process.GetProcessesByName).ToMultiDisposable();
         foreach (var process in processes)
         {
            // An exception for one process, for example when it has exited, skips the rest of its
            // steps; any usage added before the failure stays in the totals.
            try
            {
               // Type them correctly (especially LinkLayer and Windowless).
               name = GetGarmeVanProcessType(process);

               // Summarize the memory usage.
               var usage = process.PrivateMemorySize64;
               AddUsage(values, process, usage, name);
               // Summarize the handles.
               AddHandles(values, process, name);

               // Runtime script needs special handling.
               var parentId = 0;
               // A failed parent lookup leaves parentId at 0, so the entry will not match any
               // parent in the nesting pass below.
               try
               {
                  using var parentProcess = NativeWin32.ParentProcessUtilities.GetParentProcess(process.Id);
                  if (parentProcess != null)
                     parentId = parentProcess.Id;
               }
               catch (Exception)
               {
               }

               // Only processes in the "GarmeVan Runtime" group get a per-process entry, which
               // PrintValues later lists one by one.
               if (name == "GarmeVan Runtime")
               {
                  ReadInformationForRuntimeScriptProcess(process.Id, out var type, out var appName);
                  values.GarmeVanRuntimeScriptProcesses.Add(new GarmeVanRuntimeScriptMemoryWatcherProcessValues
                  {
                     Type = type, AppName = appName, PID = process.Id, ParentPID = parentId, MemoryUsage = usage, ProcessName = name, StartTime = process.StartTime
                  });
               }
            }
            catch
            {
            }
         }

         // Moves each entry whose parent PID belongs to another recorded entry into that entry's
         // ChildProcesses. Example: A (PID 10, parent 5) and B (PID 20, parent 10): B moves under
         // A, and A stays top-level because 5 is not in the list. The i-- offsets RemoveAt so the
         // following entry is not skipped.
         for (var i = 0; i < values.GarmeVanRuntimeScriptProcesses.Count; i++)
         {
            var process = values.GarmeVanRuntimeScriptProcesses[i];
            if (process.ParentPID < 0) continue; // We don't have a valid pid that we can match later on.
            var parent = values.GarmeVanRuntimeScriptProcesses.FirstOrDefault(p => p.PID == process.ParentPID);
            if (parent == null) continue;

            values.GarmeVanRuntimeScriptProcesses.RemoveAt(i);
            i--;
            parent.ChildProcesses.Add(process);
            process.AppName = null; // Child processes do not have a valid AppName. Printing it probably messes up the log.
         }
      }

      private string GetGarmeVanProcessType(Process process)
      {
         // Falls back to the raw name, so unmapped processes still form their own group.
         if (!_processNames.TryGetValue(process.ProcessName, out var result)) result = process.ProcessName;
         return result;
      }

      /// <summary>
      /// Adds to the group entry and to the overall total; TryGetValue leaves 0 for a new group, so
      /// the first add starts from zero.
      /// </summary>
      private static void AddUsage(MemoryWatcherValues values, Process process, long usage, string name)
      {
         // Memory usage.
         values.GarmeVanMemoryUsageInBytesByProcess.TryGetValue(name, out var processUsage);
         values.GarmeVanMemoryUsageInBytesByProcess[name] = processUsage + usage;
         values.GarmeVanMemoryUsageInBytes += usage;
      }

      /// <summary>
      /// Same pattern as AddUsage, applied to the two handle counts from the native wrapper:
      /// per-group sums plus overall totals.
      /// </summary>
      private void AddHandles(MemoryWatcherValues values, Process process, string name)
      {
         // GDI and user handles
         NativeWin32.NativeMethods.GetGuiResources((uint) process.Id, out var gdi, out var user);
         values.GarmeVanGdiObjectsByProcess.TryGetValue(name, out var gdiObjects);
         values.GarmeVanGdiObjectsByProcess[name] = gdiObjects + gdi;
         values.GarmeVanUserObjectsByProcess.TryGetValue(name, out var userObjects);
         values.GarmeVanUserObjectsByProcess[name] = userObjects + user;

         values.GarmeVanGdiHandles += gdi;
         values.GarmeVanUserHandles += user;
      }

      /// <summary>
      /// Check if GarmeVan uses too much memory.
      /// </summary>
      private bool CheckGarmeVanUsage(MemoryWatcherValues values)
      {
         // Option is disabled.
         if (MaxAllowedGarmeVanMemoryUsageInPercent == 0f) return false;

         // Private bytes of all GarmeVan processes over physical memory, e.g. 2 GB of 16 GB gives
         // 0.125, compared against a fractional threshold.
         var percentUsage = (float) values.GarmeVanMemoryUsageInBytes / values.TotalMemoryInBytes;
         if (percentUsage > MaxAllowedGarmeVanMemoryUsageInPercent)
         {
            // The message shows the absolute size, the actual percentage and the limit, all
            // formatted by the helpers below.
            _logger.ShouldNotHappen($"GarmeVan is using a huge amount of memory: {BigNumberToString(values.GarmeVanMemoryUsageInBytes)}, {PercentToString(percentUsage)} > {PercentToString(MaxAllowedGarmeVanMemoryUsageInPercent)}");
            return true;
         }

         return false;
      }

      /// <summary>
      /// Check if the actual memory usage of the operating system is too high, releasing the whole runtime.
      /// </summary>
      private bool CheckMemoryUsage(MemoryWatcherValues values)
      {
         // Option is disabled.
         if (MaxAllowedMemoryUsageInPercent == 0f) return false;


         // Same ratio as MemoryUsageInPercent in the snapshot, computed again here from the byte
         // fields.
         var percentUsage = (float) values.MemoryUsageInBytes / values.TotalMemoryInBytes;
         if (percentUsage > MaxAllowedMemoryUsageInPercent)
         {
            _logger.ShouldNotHappen($"Memory usage on the system is very high: {BigNumberToString(values.MemoryUsageInBytes)}, {PercentToString(percentUsage)} > {PercentToString(MaxAllowedMemoryUsageInPercent)}");
            return true;
         }

         return false;
      }

      /// <summary>
      /// Check if the actual page file usage of the operating system is too high, releasing the whole runtime.
      /// </summary>
      private bool CheckPageFileUsage(MemoryWatcherValues values)
      {
         // Option is disabled.
         if (MaxAllowedPageFileUsageInPercent == 0f) return false;


         // Uses the ratio already stored by the Values getter.
         if (values.PageFileUsageInPercent > MaxAllowedPageFileUsageInPercent)
         {
            _logger.ShouldNotHappen($"PageFile usage on the system is very high: {BigNumberToString(values.PageFileUsageInBytes)}, {PercentToString(values.PageFileUsageInPercent)} > {PercentToString(MaxAllowedPageFileUsageInPercent)}");
            return true;
         }

         return false;
      }

      /// <summary>
      /// Divides by 1024 until the value is below 1024 and counts the steps to pick the unit.
      /// Examples: 5,368,709,120 becomes 5 after three steps and prints "5 GB"; 1536 prints "1.5
      /// kB". The float uses default formatting, so fractions are not rounded.
      /// </summary>
      private string BigNumberToString(long number, bool sign = false)
      {
         // Get rid of the negative sign
         var n = (float) Math.Abs(number);

         var counter = 0;
         while (n >= 1024)
         {
            ++counter;
            n /= 1024;
         }

         var suffix = "B";
         switch (counter)
         {
            case 0:
               suffix = "B";
               break;
            case 1:
               suffix = "kB";
               break;
            case 2:
               suffix = "MB";
               break;
            case 3:
               suffix = "GB";
               break;
            case 4:
               suffix = "TB";
               break;
            case 5:
               suffix = "PB";
               break;
            case 6:
               suffix = "EB";
               break;
            case 7:
               suffix = "ZB";
               break;
            case 8:
               suffix = "YB";
               break;
            default:
               suffix = "Invalid-Large-Number"; // All the numbers that go so high that it doesn't fit into the long anymore.
               break;
         }

         var sx = string.Empty;
         // A negative number always gets "-", because Math.Abs removed its sign above; "+" appears
         // only when sign is requested, and zero gets neither.
         if (sign || number < 0)
         {
            if (number > 0) sx = "+";
            else if (number < 0) sx = "-";
         }

         return $"{sx}{n} {suffix}";
      }

      /// <summary>
      /// No unit scaling: prints the raw count, with "+" for positive values when sign is set;
      /// negative numbers keep the minus from normal formatting.
      /// </summary>
      private string BigNumberToStringNoSuffix(long number, bool sign = false)
      {
         var sx = string.Empty;
         if (sign)
         {
            if (number > 0) sx = "+";
         }

         return $"{sx}{number}";
      }

      private string PercentToString(float percent)
      {
         // Truncates instead of rounding: 0.756 prints as "75%".
         return $"{(int) ((percent * 100.0f))}%";
      }

      /// <summary>
      /// On the first call the baseline is the current snapshot, so every difference is zero and no
      /// change text is printed.
      /// </summary>
      private void PrintValues(MemoryWatcherValues values)
      {
         // Update the diff tracking value.
         if (_lastValues == null) _lastValues = values;

         // This function prints the current memory usage and the used handles (Window objects, as I understand it).
         // It also prints the change since the last time the function was called.
         var sw = new StringWriter();

         // The diff helpers return empty text when a value is unchanged or the old value is 0, so
         // a group that is new since the last print shows no change.
         var garmeVanMemoryDiff = BigNumberToString(values.GarmeVanMemoryUsageInBytes) + BigNumberDiffToString(values.GarmeVanMemoryUsageInBytes, _lastValues.GarmeVanMemoryUsageInBytes, true);
         var garmeVanGdiDiff = $"GDI: {values.GarmeVanGdiHandles}" + BigNumberDiffToStringNoSuffix(values.GarmeVanGdiHandles, _lastValues.GarmeVanGdiHandles, true);
         var garmeVanUserDiff = $"User: {values.GarmeVanUserHandles}" + BigNumberDiffToStringNoSuffix(values.GarmeVanUserHandles, _lastValues.GarmeVanUserHandles, true);

         // The system lines put ", change: ..." inside the same parentheses as the percentage and
         // total.
         var memoryUsageDiff = BigNumberToString(values.MemoryUsageInBytes) + $" ({PercentToString(values.MemoryUsageInPercent)} of " + BigNumberToString(values.TotalMemoryInBytes) + BigNumberDiffToString(values.MemoryUsageInBytes, _lastValues.MemoryUsageInBytes, false) + ")";
         var pageFileUsageDiff = BigNumberToString(values.PageFileUsageInBytes) + $" ({PercentToString(values.PageFileUsageInPercent)} of " + BigNumberToString(values.TotalPageFileInBytes) + BigNumberDiffToString(values.PageFileUsageInBytes, _lastValues.PageFileUsageInBytes, false) + ")";

         sw.WriteLine("Memory usage:");
         sw.WriteLine("   PageFile:        " + pageFileUsageDiff);
         sw.WriteLine("   Memory:          " + memoryUsageDiff);
         sw.WriteLine("   GarmeVan total: " + garmeVanMemoryDiff + ", " + garmeVanGdiDiff + ", " + garmeVanUserDiff);

         // Groups come from the memory dictionary. Handle or baseline entries that are missing
         // read as 0 through TryGetValue.
         foreach (var process in values.GarmeVanMemoryUsageInBytesByProcess.Keys)
         {
            values.GarmeVanMemoryUsageInBytesByProcess.TryGetValue(process, out var memoryUsageInBytes);
            values.GarmeVanGdiObjectsByProcess.TryGetValue(process, out var gdiHandles);
            values.GarmeVanUserObjectsByProcess.TryGetValue(process, out var userHandles);
            _lastValues.GarmeVanMemoryUsageInBytesByProcess.TryGetValue(process, out var memoryUsageInBytesOld);
            _lastValues.GarmeVanGdiObjectsByProcess.TryGetValue(process, out var gdiHandlesOld);
            _lastValues.GarmeVanUserObjectsByProcess.TryGetValue(process, out var userHandlesOld);

            var memoryDiff = BigNumberToString(memoryUsageInBytes) + BigNumberDiffToString(memoryUsageInBytes, memoryUsageInBytesOld, true);
            var gdiDiff = $"GDI: {gdiHandles}" + BigNumberDiffToStringNoSuffix(gdiHandles, gdiHandlesOld, true);
            var userDiff = $"User: {userHandles}" + BigNumberDiffToStringNoSuffix(userHandles, userHandlesOld, true);

            sw.WriteLine("   " + process + ": " + memoryDiff + ", " + gdiDiff + ", " + userDiff);
            // Called for every group, but it writes lines only where per-process runtime-script
            // entries exist.
            PrintRuntimeScriptChildProcessDetails(process, _lastValues, values, sw);
         }

         var valueString = sw.ToString();
         _logger.Debug(valueString.TrimEnd());
         // Becomes the baseline for the next print, whether the print came from the timer or from
         // PrintCurrentValues.
         _lastValues = values;
      }

      /// <summary>
      /// Special function for <see cref="PrintValues"/> that prints the runtime script sub-processes and the change since last value diff. 
      /// </summary>
      private void PrintRuntimeScriptChildProcessDetails(string processName, MemoryWatcherValues lastValues, MemoryWatcherValues values, StringWriter sw)
      {
         // Entries are only recorded for the "GarmeVan Runtime" group, so for any other group both
         // sequences are empty and nothing is written.
         var processInfosOld = lastValues.GarmeVanRuntimeScriptProcesses.Where(p => p.ProcessName == processName);
         var processInfosNew = values.GarmeVanRuntimeScriptProcesses.Where(p => p.ProcessName == processName);
         // Unites PIDs from both snapshots and orders them by start time, so exited processes (old
         // only) and new ones (new only) are both listed.
         var pids = processInfosOld.Concat(processInfosNew).OrderBy(p => p.StartTime).Select(p => p.PID).Distinct();

         // Runtime script processes are printed with their details and child processes.
         if (processName == "GarmeVan Runtime")
         {
            foreach (var pid in pids)
            {
               // Prefers the older record and falls back to the new one, so processes that have
               // exited still show their AppName and Type.
               var processInfo = processInfosOld.FirstOrDefault(p => p.PID == pid) ?? processInfosNew.FirstOrDefault(p => p.PID == pid);
               if (processInfo == null) continue;
               sw.Write("      ");

               // Memory diff as string
               var processInfoDiffString = BuildChangeText(pid, processInfosOld, processInfosNew);
               // The app name is left-aligned in 10 characters and the type right-aligned in 14,
               // so the columns line up across rows.
               sw.Write(string.Format("{0,-10} (Type = {1,14}, PID = {2}, Mem = {3}): ", processInfo.AppName, processInfo.Type, processInfo.PID, processInfoDiffString));

               foreach (var childProcess in processInfo.ChildProcesses)
               {
                  // Children are listed on the parent's line by type and PID only.
                  sw.Write(string.Format("{0} ({1}), ", childProcess.Type, childProcess.PID, processInfoDiffString));
               }

               sw.WriteLine();
            }
         }
         else
         {
            foreach (var pid in pids)
            {
               var processInfoDiffString = BuildChangeText(pid, processInfosOld, processInfosNew);
               var pidString = string.Format("PID = {0}", pid);
               sw.WriteLine("      " + pidString + ": " + processInfoDiffString);
            }
         }
      }

      private string BuildChangeText(int pid, IEnumerable<GarmeVanRuntimeScriptMemoryWatcherProcessValues> processInfosOld, IEnumerable<GarmeVanRuntimeScriptMemoryWatcherProcessValues> processInfosNew)
      {
         // A PID missing from a snapshot counts as 0. A process that has exited prints "0 B
         // (change: -x)"; a new one prints its size with no change text, because the old value is
         // 0.
         var oldProcessMemory = processInfosOld.FirstOrDefault(p => p.PID == pid)?.MemoryUsage ?? 0;
         var newProcessMemory = processInfosNew.FirstOrDefault(p => p.PID == pid)?.MemoryUsage ?? 0;

         return BigNumberToString(newProcessMemory) + BigNumberDiffToString(newProcessMemory, oldProcessMemory, true);
      }

      private void ReadInformationForRuntimeScriptProcess(int pid, out string type, out string appName)
      {
         // These defaults stay when the command line is null, because of the early return below.
         type = "Unknown";
         appName = string.Empty;
         // First, check if we can find the type of the process (fullscreen, regular, nocefbrowser).
         try
         {
            using (Process process = Process.GetProcessById(pid))
            {
               string commandLine = process.GetCommandLine();
               Match match;
               if (commandLine == null) return;

               // The lazy group captures the first quoted value after -script; for -script "abc"
               // the type is "abc". Without that switch the process is reported as "idle".
               match = Regex.Match(commandLine, "-script \"(.*?)\"");
               if (match.Success)
               {
                  type = match.Groups[1].Value;
               }
               else
               {
                  type = "idle";
               }

               // The last quoted substring of the command line is treated as the script file path.
               string filePath = GetFilePath(commandLine);

               // No quoted path, or a path ending in NUL, gives a null app name, which prints as
               // an empty column.
               if ((filePath == null) || (filePath.EndsWith("NUL", StringComparison.InvariantCultureIgnoreCase)))
               {
                  appName = null;
               }
               else
               {
                  // Translate the file path to the app name.
                  if (filePath.EndsWith("start.kix", StringComparison.InvariantCultureIgnoreCase))
                  {
                     // this is start.kix inside a package. The app name is the folder name
                     appName = Path.GetFileName(Path.GetDirectoryName(filePath));
                  }
                  else
                  {
                     // the file has the app name
                     appName = Path.GetFileName(filePath);
                  }
               }
            }
         }
         catch (ArgumentException)
         {
            // Process.GetProcessById throws ArgumentException when no process with that ID is
            // running.
            type = "Shut down";
         }
         catch
         {
            type = "Unknown";
         }
      }

      private string GetFilePath(string commandLine)
      {
         // Returns the text between the last two quotes, e.g. x.exe -script "a" "C:\p\start.kix"
         // gives C:\p\start.kix. With only one quote, the backward search returns -1, and the path
         // starts at index 0.
         int lastQuote = commandLine.LastIndexOf('"');
         if (lastQuote == -1)
            return null;

         int firstQuote = commandLine.LastIndexOf('"', lastQuote - 1) + 1;
         if (firstQuote == -1)
            return null;

         return commandLine.Substring(firstQuote, lastQuote - firstQuote);
      }

      private string BigNumberDiffToString(long current, long old, bool inParentheses)
      {
         // No change text when a value is unchanged or there is no previous value; otherwise a
         // signed, unit-scaled difference, either in parentheses or after a comma.
         if ((old == current) || (old == 0))
            return string.Empty;
         if(inParentheses) 
            return " (change: " + BigNumberToString(current - old, true) + ")";
         return ", change: " + BigNumberToString(current - old, true);
      }

      /// <summary>
      /// Same rules as BigNumberDiffToString but for raw handle counts, with no unit suffix.
      /// </summary>
      private string BigNumberDiffToStringNoSuffix(long current, long old, bool inParentheses)
      {
         if ((old == current) || (old == 0))
            return string.Empty;
         if (inParentheses)
            return " (change: " + BigNumberToStringNoSuffix(current - old, true) + ")";
         return ", change: " + BigNumberToStringNoSuffix(current - old, true);
      }
   }
}
