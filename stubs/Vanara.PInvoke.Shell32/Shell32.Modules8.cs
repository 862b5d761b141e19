// Stand-in for the Vanara.PInvoke.Shell32 package (not served by NuGet here): the notification-area flags
// (Shell_NotifyIcon's NIF, NIS, NIIF and NIM values) that the runtime's tray-icon copy reads.
namespace Vanara.PInvoke
{
    public static partial class Shell32
    {
        [System.Flags]
        public enum NIF : uint
        {
            NIF_MESSAGE = 0x1,
            NIF_ICON = 0x2,
            NIF_TIP = 0x4,
            NIF_STATE = 0x8,
            NIF_INFO = 0x10,
            NIF_GUID = 0x20,
            NIF_REALTIME = 0x40,
            NIF_SHOWTIP = 0x80,
        }

        [System.Flags]
        public enum NIS : uint
        {
            NIS_HIDDEN = 0x1,
            NIS_SHAREDICON = 0x2,
        }

        [System.Flags]
        public enum NIIF : uint
        {
            NIIF_NONE = 0x0,
            NIIF_INFO = 0x1,
            NIIF_WARNING = 0x2,
            NIIF_ERROR = 0x3,
            NIIF_USER = 0x4,
            NIIF_NOSOUND = 0x10,
            NIIF_LARGE_ICON = 0x20,
            NIIF_RESPECT_QUIET_TIME = 0x80,
        }

        public enum NIM : uint
        {
            NIM_ADD = 0x0,
            NIM_MODIFY = 0x1,
            NIM_DELETE = 0x2,
            NIM_SETFOCUS = 0x3,
            NIM_SETVERSION = 0x4,
        }
    }
}
