using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;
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
        public void CriticalKeysAreBlockedAndOthersPass()
        {
            Assert.True(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.LWin, 0));
            Assert.True(IsBlocked(User32.WindowMessage.WM_SYSKEYDOWN, Keys.Tab, User32.LLKHF.LLKHF_ALTDOWN));
            Assert.True(IsBlocked(User32.WindowMessage.WM_SYSKEYDOWN, Keys.Escape, User32.LLKHF.LLKHF_ALTDOWN));
            // Plain Escape is not blocked outright: only Ctrl+Esc is, and the hook asks user32 whether Ctrl is held (the host's edge).
            Assert.IsAssignableFrom<TypeLoadException>(Record.Exception(() => IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Escape, 0))?.InnerException);

            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Escape, User32.LLKHF.LLKHF_INJECTED));
            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYDOWN, Keys.Tab, 0));
            Assert.False(IsBlocked(User32.WindowMessage.WM_KEYUP, Keys.LWin, 0));
        }
    
        private sealed class Explorer : IExplorerController
        {
            public int Starts;
            public HWND ShellWindowHandle => default;
            public bool SuppressWindowsUi { get; set; }
            public bool SuppressWindowsExplorerWindows { get; set; }
            public bool HasInitializedProfile { get; set; }
            public Task RestartExplorerShell(Action actionWhenStateIsReached = null) => Task.CompletedTask;
            public Task StartExplorerShell(Action actionWhenStateIsReached = null) { Starts++; return Task.CompletedTask; }
            public Task StartCustomShell(Action actionWhenStateIsReached = null) => Task.CompletedTask;
            public void Dispose() { }
        }

        // ProfileInitializer is internal to the shell (a WPF assembly, whose friend attributes Mono cannot read).
        private static bool InitializeProfile(IExplorerController explorer, Func<bool> isShellMissing, Func<Action> suppressLiveUpdate, Func<int, Task> delay, Func<long> getTimestamp)
        {
            var initializer = Activator.CreateInstance(typeof(DisableSystemCriticalKeys).Assembly.GetType("ProfileInitializer"), explorer, isShellMissing, suppressLiveUpdate, delay, getTimestamp);
            return ((Task<bool>)initializer.GetType().GetMethod("InitializeAsync").Invoke(initializer, null)).Result;
        }

        [Fact]
        public void ProfileIsInitializedOnlyWhenExplorerEndsWithin30SecondsAndStaysGone()
        {
            long now = 0;
            var reverted = 0;
            Func<int, Task> delay = ms => { now += ms * System.Diagnostics.Stopwatch.Frequency / 1000; return Task.CompletedTask; };

            var explorer = new Explorer();
            var checks = 0;
            Func<bool> isShellMissing = () => ++checks > 3;
            Assert.True(InitializeProfile(explorer, isShellMissing, () => () => reverted++, delay, () => now));
            Assert.True(explorer.HasInitializedProfile);
            Assert.False(explorer.SuppressWindowsExplorerWindows);
            Assert.True(InitializeProfile(explorer, isShellMissing, () => () => reverted++, delay, () => now));
            Assert.Equal(1, explorer.Starts);

            var stuck = new Explorer();
            Assert.False(InitializeProfile(stuck, () => false, () => () => reverted++, delay, () => now));
            Assert.False(stuck.HasInitializedProfile);
            Assert.False(stuck.SuppressWindowsExplorerWindows);
            Assert.Equal(2, reverted);
        }
    }
}
