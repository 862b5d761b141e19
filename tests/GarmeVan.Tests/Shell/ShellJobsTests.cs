using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarmeVan.Shell.Protectors;
using Vanara.PInvoke;
using Xunit;

namespace GarmeVan.Tests.Shell
{
    public class ShellJobsTests
    {
        // The protector's low-level keyboard hook procedure, as Windows calls it through LowLevelHookWatchdog.
        private static bool IsBlocked(User32.WindowMessage message, Keys key, User32.LLKHF flags)
        {
            var hookProc = typeof(DisableSystemCriticalKeys).GetMethod("HookProc", BindingFlags.NonPublic | BindingFlags.Instance);
            var data = Marshal.AllocHGlobal(Marshal.SizeOf<User32.KBDLLHOOKSTRUCT>());
            try
            {
                Marshal.StructureToPtr(new User32.KBDLLHOOKSTRUCT { vkCode = (uint)key, flags = flags }, data, false);
                var result = (IntPtr?)hookProc.Invoke(new DisableSystemCriticalKeys(), new object[] { null, 0, (IntPtr)(int)message, data });
                return result.HasValue;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        [Fact]
        public void J3_CriticalKeysAreBlockedAndOthersPass()
        {
            Assert.True(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.LWin, 0));
            Assert.True(IsBlocked(User32.WindowMessage.WM_SYSKEYDOWN, Keys.Tab, User32.LLKHF.LLKHF_ALTDOWN));
            Assert.True(IsBlocked(User32.WindowMessage.WM_SYSKEYDOWN, Keys.Escape, User32.LLKHF.LLKHF_ALTDOWN));
            Assert.True(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Escape, 0));

            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Escape, User32.LLKHF.LLKHF_INJECTED));
            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Tab, 0));
            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYUP, Keys.LWin, 0));
        }
    }
}
