using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;

namespace GarmeVan.ScreenReader.LowLevelHooks
{
    /// <summary>
    /// A low-level Windows hook (keyboard or mouse) that hands each input to <see cref="InputReceived"/>;
    /// an input a listener eats is not passed on to the next hook.
    /// </summary>
    public abstract class LowLevelHookHandler<TDataStruct> : IDisposable
        where TDataStruct : struct
    {
        private readonly User32.HookType hookType;
        private readonly object syncRoot = new object();
        private User32.HookProc? hookProc;
        private User32.SafeHHOOK? hook;

        protected LowLevelHookHandler(User32.HookType hookType)
        {
            this.hookType = hookType;
        }

        public event LowLevelHookHandlerInputReceivedEventHandler<TDataStruct>? InputReceived;

        public void Start(HINSTANCE? module)
        {
            lock (syncRoot)
            {
                if (hook != null)
                    return;

                hookProc = OnHook;
                hook = User32.SetWindowsHookEx(hookType, hookProc, module ?? HINSTANCE.NULL, 0);
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                hook?.Dispose();
                hook = null;
                hookProc = null;
            }
        }

        public void Dispose() => Stop();

        private IntPtr OnHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && OnInput((User32.WindowMessage)(uint)wParam.ToInt64(), Marshal.PtrToStructure<TDataStruct>(lParam)))
                return (IntPtr)1;

            return User32.CallNextHookEx(hook, nCode, wParam, lParam);
        }

        /// <returns>True when a listener ate the input.</returns>
        internal bool OnInput(User32.WindowMessage message, TDataStruct data)
        {
            var payload = new LowLevelHookWatcherPayload<TDataStruct>(message, data);
            InputReceived?.Invoke(this, payload);
            return payload.ShouldEat;
        }
    }

    public sealed class LowLevelKeyboardHookHandler : LowLevelHookHandler<User32.KBDLLHOOKSTRUCT>
    {
        public LowLevelKeyboardHookHandler() : base(User32.HookType.WH_KEYBOARD_LL)
        {
        }
    }

    public sealed class LowLevelMouseHookHandler : LowLevelHookHandler<User32.MSLLHOOKSTRUCT>
    {
        public LowLevelMouseHookHandler() : base(User32.HookType.WH_MOUSE_LL)
        {
        }
    }

    /// <summary>
    /// One input of a low-level hook: the window message and the hook's data structure.
    /// </summary>
    public sealed class LowLevelHookWatcherPayload<TDataStruct>
        where TDataStruct : struct
    {
        public readonly User32.WindowMessage Message;
        public readonly TDataStruct Data;

        public LowLevelHookWatcherPayload(User32.WindowMessage message, TDataStruct data)
        {
            Message = message;
            Data = data;
        }

        public bool ShouldEat { get; private set; }

        public void EatInput() => ShouldEat = true;
    }
}
