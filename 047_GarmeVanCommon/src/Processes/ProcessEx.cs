/*
 * Extension helpers for System.Diagnostics.Process built on Vanara Kernel32 calls. They cover
 * testing for exit through a native handle, three ways of registering an exit callback, awaiting
 * exit, comparing process identity by id plus start time, terminating, killing through an external
 * program named by au.ly, and reading the command line through WMI. A native handle opened with
 * SYNCHRONIZE is wrapped in WaitHandleFromHprocess so that WaitHandle APIs can wait on it. The
 * managed Exited route and the native wait route are separate implementations with different
 * cancellation behaviour.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Threading.Tasks;
using Vanara.Extensions;
using Vanara.PInvoke;

namespace GarmeVan.Common.Processes
{
    public static class ProcessEx
    {
        /// <summary>
        /// A null process counts as exited. Otherwise the method opens a query handle, adding
        /// SYNCHRONIZE only when a wait test is requested, because WaitOne needs that right.
        /// </summary>
        public static bool CheckHasExited(this Process that, bool useWaitTest = true)
        {
            var result = default(bool);

            if (that == null)
            {
                return true;
            }

            using (Kernel32.SafeHPROCESS process = Kernel32.OpenProcess(
                (useWaitTest ? ACCESS_MASK.SYNCHRONIZE : 0) | (ACCESS_MASK)(uint) Kernel32.ProcessAccess.PROCESS_QUERY_INFORMATION,
                false,
                (uint) that.Id))
            {
                // If the native open fails, the method falls back to the managed HasExited.
                if (process.IsInvalid)
                {
                    result = that.HasExited;
                }
                else if (process.IsNull)
                {
                    result = true;
                }
                else
                {
                    // Any exit code other than 259 counts as exited. A failed call or the value
                    // 259 falls through to the wait test, and with useWaitTest false the result
                    // stays false.
                    if (Kernel32.GetExitCodeProcess(process.DangerousGetHandle(), out uint exitCode) &&
                        exitCode != 259U)
                    {
                        result = true;
                    }
                    else if (useWaitTest)
                    {
                        var processWaitHandle = new WaitHandleFromHprocess(process);

                        try
                        {
                            // A zero timeout tests the signalled state without blocking; a
                            // signalled process handle means the process has ended.
                            result = processWaitHandle.WaitOne(0, false);
                        }
                        finally
                        {
                            // Disposing the wrapper leaves the native handle open, since it does
                            // not own it; the surrounding using closes the handle.
                            processWaitHandle.Dispose();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs a pool task that blocks until the process exits or the token is cancelled, then
        /// invokes the callback in finally unless cancellation was requested. The callback
        /// therefore also fires when the handle cannot be opened, when the process has already
        /// exited, or when an exception is swallowed. If the token is already cancelled before the
        /// task starts, Task.Run never runs the body and the callback is not invoked.
        /// </summary>
        public static void RegisterOnExitedEx(this Process that, Action callback,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            Task.Run(delegate
            {
                try
                {
                    using (Kernel32.SafeHPROCESS process =
                        Kernel32.OpenProcess(ACCESS_MASK.SYNCHRONIZE | (ACCESS_MASK)(uint) Kernel32.ProcessAccess.PROCESS_QUERY_INFORMATION,
                            false, (uint) that.Id))
                    {
                        if (process.IsInvalid || process.IsNull)
                        {
                            return;
                        }

                        if (Kernel32.GetExitCodeProcess(process.DangerousGetHandle(), out uint exitCode) && exitCode != 259U)
                        {
                            return;
                        }

                        using (var processWaitHandle = new WaitHandleFromHprocess(process))
                        {
                            // Waits without a timeout (-1) for whichever signals first, the
                            // process or the token; finally decides whether the callback runs.
                            WaitHandle.WaitAny(new[]
                            {
                                processWaitHandle,
                                cancellationToken.WaitHandle
                            }, -1, false);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // A cancellation that arrives after exit but before this check still
                    // suppresses the callback.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        callback();
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Adapter that discards the Process argument.
        /// </summary>
        public static void RegisterOnExited(this Process that, Action callback, bool checkHasExited = true,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            that.RegisterOnExited(delegate(Process _) { callback(); }, checkHasExited, cancellationToken);
        }

        /// <summary>
        /// Uses the managed Exited event plus an immediate HasExited check. raisedCallback, guarded
        /// by syncRoot, ensures the callback is scheduled at most once and never after cancellation
        /// wins.
        /// </summary>
        public static void RegisterOnExited(this Process that, Action<Process> callback, bool checkHasExited = true,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            object syncRoot = new object();
            bool raisedCallback = false;
            CancellationTokenRegistration registration = default(CancellationTokenRegistration);

            // If the token is already cancelled, Register runs this at once, so the later hook and
            // RaiseIfExited find raisedCallback set and do nothing.
            registration = cancellationToken.Register(delegate
            {
                lock (syncRoot)
                {
                    if (raisedCallback)
                    {
                        return;
                    }

                    raisedCallback = true;
                    that.Exited -= OnExited;
                }
            });

            void OnExited(object s, EventArgs e)
            {
                lock (syncRoot)
                {
                    if (raisedCallback)
                    {
                        return;
                    }

                    raisedCallback = true;
                    that.Exited -= OnExited;

                    // The callback runs on a pool task, so it never runs while syncRoot is held or
                    // on the thread raising Exited.
                    Task.Run(delegate { callback(that); });
                }

                // Disposed outside the lock because disposing a registration waits for a running
                // cancellation callback, and that callback may itself be waiting on syncRoot.
                registration.Dispose();
            }

            // Covers an exit that happened before the handler was attached; if HasExited throws,
            // the process is treated as exited.
            void RaiseIfExited()
            {
                try
                {
                    if (that.HasExited)
                    {
                        OnExited(null, EventArgs.Empty);
                    }
                }
                catch
                {
                    OnExited(null, EventArgs.Empty);
                }
            }

            // If enabling events or hooking throws, the catch still runs the exit check, so a
            // process that cannot be watched can still be reported.
            try
            {
                that.EnableRaisingEvents = true;
                that.Exited += OnExited;

                // With checkHasExited false, only the Exited event can trigger the callback.
                if (checkHasExited)
                {
                    RaiseIfExited();
                }
            }
            catch
            {
                if (checkHasExited)
                {
                    RaiseIfExited();
                }
            }
        }

        /// <summary>
        /// Completes when the process exits, or with a cancelled task when the token fires; a null
        /// process completes immediately.
        /// </summary>
        public static async Task WaitForExitAsync(this Process process,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (process == null)
            {
                return;
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that raises Exited or cancels the token.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // An InvalidOperationException is swallowed only when the process has already
                // exited; in every other case it propagates.
                process.EnableRaisingEvents = true;
            }
            catch (InvalidOperationException) when (process.HasExited)
            {
            }

            CancellationTokenRegistration cancellationRegistration =
                cancellationToken.Register(() => tcs.TrySetCanceled());

            try
            {
                process.Exited += Async_OnExited;

                // Checked after hooking, so an exit that happens between enabling events and
                // hooking is still observed. The exit code passed here is discarded by the untyped
                // await.
                if (process.HasExited)
                {
                    tcs.TrySetResult(process.ExitCode);
                }

                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                // Unhooked even on cancellation, so the Process object does not keep the handler
                // alive.
                process.Exited -= Async_OnExited;
                cancellationRegistration.Dispose();
            }

            return;

            void Async_OnExited(object sender, EventArgs e)
            {
                tcs.TrySetResult(null);
            }
        }

        /// <summary>
        /// Compares by reference first, then by Id, StartTime and MachineName in that order. If a
        /// property throws, the result is whatever sameSoFar held at that point: for example, equal
        /// ids with a StartTime that throws return true, while an Id that throws returns false.
        /// </summary>
        public static bool IsEqual(this Process a, Process b)
        {
            var result = default(bool);

            bool sameSoFar = false;

            try
            {
                if (a == b)
                {
                    result = true;
                }
                else if (a == null || b == null)
                {
                    result = false;
                }
                else
                {
                    sameSoFar = a.Id == b.Id;

                    if (!sameSoFar)
                    {
                        result = false;
                    }
                    else
                    {
                        sameSoFar = a.StartTime == b.StartTime;

                        if (!sameSoFar)
                        {
                            result = false;
                        }
                        else
                        {
                            sameSoFar = a.MachineName == b.MachineName;
                            result = sameSoFar;
                        }
                    }
                }
            }
            catch
            {
                result = sameSoFar;
            }

            return result;
        }

        /// <summary>
        /// Returns false only when the ids differ, or when both creation times can be read and
        /// differ. Failing to open the other process or read its times yields true.
        /// </summary>
        public static bool IsEqual(this Process that, int otherProcessId, bool checkOnlyPid = false)
        {
            var result = default(bool);

            if (that.Id != otherProcessId)
            {
                return false;
            }

            if (checkOnlyPid)
            {
                return true;
            }

            Kernel32.SafeHPROCESS process = Kernel32.OpenProcess(
                ACCESS_MASK.SYNCHRONIZE | (ACCESS_MASK)(uint) Kernel32.ProcessAccess.PROCESS_QUERY_INFORMATION,
                false,
                (uint) otherProcessId);

            if (process.IsInvalid || process.IsNull)
            {
                return true;
            }

            try
            {
                if (!Kernel32.GetProcessTimes(process, out var lpCreationTime, out System.Runtime.InteropServices.ComTypes.FILETIME _, out System.Runtime.InteropServices.ComTypes.FILETIME _,
                    out System.Runtime.InteropServices.ComTypes.FILETIME _))
                {
                    result = true;
                }
                else
                {
                    DateTime startTime = that.StartTime;
                    // The native creation time is a UTC FILETIME, while StartTime is local, so it
                    // is converted before the exact tick comparison.
                    result = startTime.ToUniversalTime() == DateTime.FromFileTimeUtc(lpCreationTime.ToInt64());
                }
            }
            finally
            {
                process.Close();
            }

            return result;
        }

        /// <summary>
        /// Calls TerminateProcess on the Process's own handle with the given exit code; the return
        /// value is discarded, so a failed call goes unnoticed.
        /// </summary>
        public static void Kill(this Process that, uint exitCode)
        {
            _ = Kernel32.TerminateProcess((HPROCESS) that.SafeHandle.DangerousGetHandle(), exitCode);
        }

        public static void TaskKill(this Process that)
        {
            TaskKill(that.Id);
        }

        /// <summary>
        /// Runs one of two programs whose names come from au.ly, with arguments formatted around
        /// the id, hidden and without the shell, then waits for it to finish. Only an exception
        /// triggers the retry with the other program; the child's exit code is not examined. An
        /// exception from that retry is rethrown.
        /// </summary>
        public static void TaskKill(int processId, bool useNativeTaskKill = false)
        {
            Process process = default;

            string fileName = useNativeTaskKill ? au.ly(-1790884104) : au.ly(-1790884153);

            try
            {
                using (process = Process.Start(new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = fileName,
                    Arguments = string.Format(au.ly(-1790884117), processId),
                    UseShellExecute = false
                }))
                {
                    process.WaitForExit();
                }
            }
            catch
            {
                if (!useNativeTaskKill)
                {
                    TaskKill(processId, true);
                    return;
                }

                throw;
            }
        }

        /// <summary>
        /// Disposes the Process object after reading its Id.
        /// </summary>
        public static int CurrentProcessId
        {
            get
            {
                var result = default(int);

                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    int id = currentProcess.Id;
                    result = id;
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the WMI query by appending the id to an au.ly prefix. SingleOrDefault gives null
        /// when nothing matches and throws when there is more than one result. The property named
        /// by au.ly is returned as a string, or null when it is missing.
        /// </summary>
        public static string GetCommandLine(this Process process)
        {
            int id = process.Id;
            string prefix = au.ly(-1790884323);

            using (var searcher = new ManagementObjectSearcher(prefix + id))
            using (ManagementObjectCollection objects = searcher.Get())
            {
                return objects.Cast<ManagementBaseObject>().SingleOrDefault()?[au.ly(-1790884260)]?.ToString();
            }
        }

        /// <summary>
        /// Wraps a borrowed process handle with ownsHandle false, so disposing the wrapper never
        /// closes it; the wrapper must not outlive the SafeHPROCESS it came from.
        /// </summary>
        private sealed class WaitHandleFromHprocess : WaitHandle
        {
            public WaitHandleFromHprocess(Kernel32.SafeHPROCESS process)
            {
                SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(process.DangerousGetHandle(), false);
            }
        }
    }
}
