using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace JsonRPC.Windows.NetPipes
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId);

        /// <summary>Reads the process id of the client of a pipe; returns 0 or the Windows error.</summary>
        public static int GetClientProcessId(NamedPipeServerStream stream, out uint processId)
        {
            processId = 0;
            try
            {
                if (GetNamedPipeClientProcessId(stream.SafePipeHandle, out processId))
                    return 0;

                var error = Marshal.GetLastWin32Error();
                return error != 0 ? error : -1;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // no kernel32 on this host
                return ex.HResult;
            }
        }
    }
}
