using System;

namespace GarmeVan.Watchdog
{
    [Flags]
    public enum ProcessKillerMethods
    {
        //-V3022
        /// <summary>
        /// Try using KillProcessWindow.KillProcess.
        /// </summary>
        KillProcess = 0x0,

        /// <summary>
        /// Try using PostMessage WM_CLOSE.
        /// </summary>
        CloseMainWindow = 0x1,

        /// <summary>
        /// Try activate process via console session handling.
        /// </summary>
        CloseConsoleSession = 0x2,

        /// <summary>
        /// Try using PostMessage WM_CLOSE on all process windows.
        /// </summary>
        CloseAllWindows = 0x4,

        /// <summary>
        /// Try all methods.
        /// </summary>
        All = KillProcess | CloseMainWindow | CloseConsoleSession | CloseAllWindows //-V3008
    }
}
