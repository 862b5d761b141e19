using System.ComponentModel;
using System.Diagnostics;
using Vanara.PInvoke;

namespace NativeWin32
{
    /// <summary>The window-to-executable lookup with its Win32 error, for the runtime's window objects (006 Windows).</summary>
    public static partial class NativeMethods
    {
        private const int ErrorInvalidWindowHandle = 1400;

        /// <summary>Full path of the executable that owns the window, or null with the reason in <paramref name="errorCode"/>.</summary>
        public static string GetProcessPathFromWindowHandle(HWND hwnd, out int errorCode)
        {
            errorCode = 0;
            uint processId = GetWindowProcessId(hwnd);
            if (processId == 0)
            {
                errorCode = ErrorInvalidWindowHandle;
                return null;
            }

            try
            {
                using (var process = Process.GetProcessById((int)processId))
                    return process.MainModule?.FileName;
            }
            catch (Win32Exception ex)
            {
                errorCode = ex.NativeErrorCode;
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
