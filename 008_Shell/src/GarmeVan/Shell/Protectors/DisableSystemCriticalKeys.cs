/*
 * While started, a low-level keyboard hook swallows key-down events for the Windows keys, Alt+Tab,
 * Alt+Esc and Ctrl+Esc; every other event passes on. The hook is owned by a LowLevelHookWatchdog
 * created in OnStart and disposed in OnStop.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common.Module;
using GarmeVan.Common.RawInput;
using Vanara.PInvoke;

namespace GarmeVan.Shell.Protectors
{
    public sealed class DisableSystemCriticalKeys : Protector
    {
        private LowLevelHookWatchdog _watchdog;

        protected override Task OnStart()
        {
            _watchdog = new LowLevelHookWatchdog(User32.HookType.WH_KEYBOARD_LL, HookProc);
            return Task.CompletedTask;
        }

        protected override Task OnStop()
        {
            _watchdog?.Dispose();
            _watchdog = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns 1 for a blocked key and null otherwise. Key-up events are never blocked because
        /// only key-down messages are checked.
        /// </summary>
        private nint? HookProc(User32.SafeHHOOK hhook, int code, nint data, nint lparam)
        {
            var structure = Marshal.PtrToStructure<User32.KBDLLHOOKSTRUCT>(lparam);
            var isBlocked = false;

            if ((int)data == (int)User32.WindowMessage.WM_KEYDOWN ||
                (int)data == (int)User32.WindowMessage.WM_SYSKEYDOWN)
            {
                var key = (Keys)structure.vkCode;
                // Alt is read from the hook flags, but Ctrl is not among them, so the Ctrl check
                // below queries GetAsyncKeyState. Bit 0x8000 there means the key is down right
                // now.
                var isAltDown = (structure.flags & User32.LLKHF.LLKHF_ALTDOWN) == User32.LLKHF.LLKHF_ALTDOWN;
                // True only when no flag bit is set at all: not extended, not injected and Alt not
                // held. So Ctrl+Esc is blocked only for a plain, physical Esc press.
                var isEscCleared = structure.flags == 0;

                if (key == Keys.LWin || key == Keys.RWin)
                {
                    isBlocked = true;
                }
                else if (key == Keys.Tab && isAltDown)
                {
                    isBlocked = true;
                }
                else if (key == Keys.Escape && isAltDown)
                {
                    isBlocked = true;
                }
                else if (key == Keys.Escape && isEscCleared && (User32.GetAsyncKeyState((int)Keys.ControlKey) & 0x8000) != 0)
                {
                    isBlocked = true;
                }
            }

            if (isBlocked)
            {
                return new IntPtr(1);
            }

            return null;
        }
    }
}
