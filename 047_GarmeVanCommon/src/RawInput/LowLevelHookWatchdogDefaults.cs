using System;
using Vanara.PInvoke;

namespace GarmeVan.Common.RawInput
{
    public partial class LowLevelHookWatchdog
    {
        /// <summary>Checks one second after raw input activity; re-hooks when the hook missed input for five seconds.</summary>
        public LowLevelHookWatchdog(User32.HookType hookType, LowLevelHookWatchdogHookProc hookProc)
            : this(hookType, hookProc, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5))
        {
        }

        /// <summary>Usage hint of this watchdog at its dispatcher.</summary>
        private string _ToString() => $"{nameof(LowLevelHookWatchdog)} [{_hookType}] #{GetHashCode()}";
    }
}
