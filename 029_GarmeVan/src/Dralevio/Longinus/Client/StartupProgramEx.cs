/*
 * Declares P/Invoke entry points into a native library loaded from a relative path, and a
 * start-program action that falls back to that library. k_StartProgramActionEx first tries the
 * inherited StartProcess. Only when that throws or returns null does it find the physical console
 * session, build a command line from StartInfo.FileName and Arguments, and call
 * CreateRemoteSessionProcessEx. It returns the Process for the id that call outputs. Its
 * constructor refuses to create the action when the library file is absent.
 */
using Dralevio.Common.TerminalServices;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Client.Watchdog.Actions;
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client
{
  class VncDll
  {
    /// <summary>
    /// The path is relative, so File.Exists resolves it against the process's current working
    /// directory.
    /// </summary>
    public const string LibraryName = @"SessionMonitor\VNC\vnc.dll";

    [DllImport(LibraryName, EntryPoint = "CreateRemoteSessionProcessW", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int CreateRemoteSessionProcessW(
        uint dwSessionId,
        [MarshalAs(UnmanagedType.LPWStr)] string lpApplicationName,
        [MarshalAs(UnmanagedType.LPWStr)] string lpCommandLine,
        [MarshalAs(UnmanagedType.LPWStr)] string lpCurrentDirectory);

    /// <summary>
    /// SetLastError = true is what lets Marshal.GetLastWin32Error read this call's error code
    /// afterwards. This variant also outputs the new process id.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateRemoteSessionProcessEx", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int CreateRemoteSessionProcessEx(
        uint dwSessionId,
        [MarshalAs(UnmanagedType.LPWStr)] string lpApplicationName,
        [MarshalAs(UnmanagedType.LPWStr)] string lpCommandLine,
        [MarshalAs(UnmanagedType.LPWStr)] string lpCurrentDirectory,
        out int processId);

    public static bool Exists => File.Exists(LibraryName);
  }

  // Attempts to use SessionMonitor/VNC/vnc.dll to run the process.
  class k_StartProgramActionEx : k_StartProgramAction
  {
    static readonly Logger Log = LogManager.GetLogger("Watchdog.StartProgramActionEx");
    /// <summary>
    /// Throwing here lets callers such as SessionMonitor catch the failure and use the base action
    /// instead.
    /// </summary>
    public k_StartProgramActionEx(IProcessHelper processHelper) : base(processHelper)
    {
      if (false == VncDll.Exists)
        throw new FileNotFoundException("No dll could be found in the specified path.", VncDll.LibraryName);
    }

    protected override Process StartProcess()
    {
      try
      {
        // The native path is a fallback: a non-null process from the base start is returned
        // directly, and an exception from it is only traced.
        Process process = base.StartProcess();
        if (process != null)
          return process;
      }
      catch (Exception ex)
      {
        Log.Trace(ex, "Failed to start the process. Exception: {0}", ex.Message);
      }

      int sessionId;
      // Without a physical console session there is no target for the native call, so the method
      // throws a plain Exception.
      if (false == k_TerminalSession.TryGetIdForPhysicalConsole(out sessionId))
      {
        Log.Info("Could not get physical console terminal session");
        throw new Exception("Could not get physical console terminal session");
      }

      var currentProcessInfo = StartInfo;

      if (currentProcessInfo == null)
        throw new InvalidOperationException("Process info is not initiated");

      if (false == VncDll.Exists)
        throw new InvalidOperationException("VNC.dll is not found");

      // The file name is quoted only when neither end already has a quote. For example,
      // C:\Apps\Mon.exe becomes "C:\Apps\Mon.exe", and an empty name stays empty.
      var commandline = currentProcessInfo.FileName.Trim();
      if (commandline.Length > 0 && commandline[0] != '"' && commandline[commandline.Length - 1] != '"')
        commandline = '"' + commandline + '"';

      // Arguments follow after one space, for example "C:\Apps\Mon.exe" -x.
      if (!string.IsNullOrEmpty(Arguments))
        commandline = commandline + ' ' + Arguments;

      int result = VncDll.CreateRemoteSessionProcessEx(
          (uint)sessionId,
          lpApplicationName: null,
          commandline,
          currentProcessInfo.WorkingDirectory,
          out int processId);
      // Read immediately after the call, so no other interop call can overwrite the error code.
      int lastError = Marshal.GetLastWin32Error();

      var resultMsg = result == 0 ? "successfully" : "failed";
      Log.Debug($"CreateRemoteSessionProcess for Session {sessionId} - \'{commandline}\'{resultMsg} (Code = {result}), LastError = {lastError}");

      // A non-zero result means failure. A non-zero last error becomes a Win32Exception; otherwise
      // the result code goes into an InvalidOperationException.
      if (0 != result)
      {
        Win32Exception win32Exception = new Win32Exception(lastError);

        if (win32Exception.NativeErrorCode != 0)
          throw win32Exception;

        throw new InvalidOperationException($"Unable to CreateRemoteSessionProcess for '{commandline}': error {result}");
      }

      // GetProcessById throws ArgumentException if the new process has already exited.
      return Process.GetProcessById(processId);
    }
  }
}
