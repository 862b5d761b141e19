using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GarmeVan.Modules.Maintenance
{
    public delegate void WakeFailedEventHandler(WakeFromStandby sender, Exception exception);

    /// <summary>
    /// A waitable timer that wakes the machine from standby at the time set (kernel32); disposing it cancels the wake-up.
    /// </summary>
    public sealed class WakeFromStandby : IDisposable
    {
        private IntPtr timer;

        public event WakeFailedEventHandler WakeFailed;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetWaitableTimer(IntPtr hTimer, ref long pDueTime, int lPeriod, IntPtr pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine, bool fResume);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CancelWaitableTimer(IntPtr hTimer);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        public void SetWakeUpTime(DateTime time)
        {
            try
            {
                if (timer == IntPtr.Zero && (timer = CreateWaitableTimer(IntPtr.Zero, true, null)) == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                long dueTime = time.ToFileTime();
                if (!SetWaitableTimer(timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, true))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            catch (Exception e)
            {
                WakeFailed?.Invoke(this, e);
            }
        }

        public void Dispose()
        {
            if (timer == IntPtr.Zero)
                return;
            CancelWaitableTimer(timer);
            CloseHandle(timer);
            timer = IntPtr.Zero;
        }
    }
}
