using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarmeVan.Common.RawInput;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Input.MouseHighlight
{
    public class MouseMoveDetector : IDisposable
    {
        private LowLevelHookWatchdog m_MouseHook;

        public event MouseMovementDetectedEventHandler MouseMovementDetected;

        public void Dispose()
        {
            this.Stop();
        }

        public void Start()
        {
            this.m_MouseHook = new LowLevelHookWatchdog(User32.HookType.WH_MOUSE_LL, delegate(User32.SafeHHOOK hook, int code, IntPtr wParam, IntPtr lParam)
            {
                if (new IntPtr(512) == wParam)
                {
                    User32.MSLLHOOKSTRUCT hookStructure = Marshal.PtrToStructure<User32.MSLLHOOKSTRUCT>(lParam);
                    bool wasRemoteMovement = (uint)hookStructure.flags != 0u;
                    Task.Run(delegate
                    {
                        this.MouseMovementDetected?.Invoke(wasRemoteMovement);
                    });
                }
                return null;
            });
        }

        public void Stop()
        {
            this.m_MouseHook.Dispose();
            this.m_MouseHook = null;
        }
    }
}
