using System;
using Linearstar.Windows.RawInput;
using NativeWin32;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using Vanara.PInvoke;

namespace GarmeVan.Common.RawInput
{
    public partial class LowLevelHookWatchdog : IDisposable
    {
        #region Fields

        private readonly object _sync = new object();
        private readonly LowLevelHookWatchdogHookProc _hookProc;
        private readonly User32.HookType _hookType;
        private readonly TimeSpan _watchDogTimeout;
        private Debouncer _debouncer;
        private SharedDispatcher _dispatcher;
        private DateTime _lastEventFromWindowsLowLevelHooksTimeUtc = DateTime.UtcNow;
        private DateTime _lastHookRestartTimeUtc = DateTime.UtcNow;

        private User32.SafeHHOOK _hook;

        private User32.HookProc _hookProcDelegate;

        #endregion

        #region Constructor

        public LowLevelHookWatchdog(User32.HookType hookType, LowLevelHookWatchdogHookProc hookProc, TimeSpan checkTimeout, TimeSpan watchDogTimeout)
        {
            if (hookType != User32.HookType.WH_MOUSE_LL && hookType != User32.HookType.WH_KEYBOARD_LL)
            {
                throw new ArgumentException($"Only hookType {User32.HookType.WH_MOUSE_LL} or {User32.HookType.WH_KEYBOARD_LL} are allowed.", nameof(hookType));
            }
            _hookProc = hookProc;
            _hookType = hookType;
            _watchDogTimeout = watchDogTimeout;
            _debouncer = new Debouncer(CheckRestartHookVoid, checkTimeout);

            if (hookType == User32.HookType.WH_MOUSE_LL)
                RawInputHandler.Instance.MouseDataReceived += UpdateLastEventFromWindowsLowLevelHooks;
            else
                RawInputHandler.Instance.KeyboardDataReceived += UpdateLastEventFromWindowsLowLevelHooks;

            ActivateWatchDog(true, false);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            lock (_sync)
            {
                try
                {
                    if(_hookType == User32.HookType.WH_MOUSE_LL)
                        RawInputHandler.Instance.MouseDataReceived -= UpdateLastEventFromWindowsLowLevelHooks;
                    else
                        RawInputHandler.Instance.KeyboardDataReceived -= UpdateLastEventFromWindowsLowLevelHooks;
                }
                catch {}
                ActivateWatchDog(false, true);

                _debouncer.Dispose();
                _debouncer = null;
            }
        }
        #endregion

        #region Watchdog

        private void CheckRestartHookVoid()
        {
            lock (_sync)
            {
                if (_debouncer == null)
                    return; //Has been disposed

                var span = TimeSpan.FromMilliseconds(Math.Abs((_lastEventFromWindowsLowLevelHooksTimeUtc - _lastHookRestartTimeUtc).TotalMilliseconds));

                if (span <= _watchDogTimeout)
                    return;

                // Set the time now, so there could not be any side effects, when the rehook fires some events.
                // This will prevent the watchdog reference update by these events.
                _lastEventFromWindowsLowLevelHooksTimeUtc = _lastHookRestartTimeUtc = DateTime.UtcNow;
                ActivateWatchDog(true, true);
            }
        }

        private void UpdateLastEventFromWindowsLowLevelHooks(InputKeyboardData _)
        {
            UpdateLastEventFromWindowsLowLevelHooksInternal();;
        }

        private void UpdateLastEventFromWindowsLowLevelHooks(InputMouseData _)
        {
            UpdateLastEventFromWindowsLowLevelHooksInternal();
        }

        private void UpdateLastEventFromWindowsLowLevelHooksInternal()
        {
            lock (_sync)
            {
                _lastEventFromWindowsLowLevelHooksTimeUtc = DateTime.UtcNow;
                _debouncer?.Invoke();
            }
        }

        private nint HookProcInternal(int nCode, nint wParam, nint lParam)
        {
            _lastHookRestartTimeUtc = DateTime.UtcNow;

            var result = default(nint?);
            if (nCode >= 0)
                result = _hookProc(_hook, nCode, wParam, lParam);

            return result ?? User32.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private void ActivateWatchDog(bool isActivated, bool hookMustBeReset)
        {
            lock (_sync)
            {
                if (hookMustBeReset)
                {
                    _dispatcher?.Invoke(UnhookHook, $"LowLevelHookWatchdog [{_hookType}]", $"Remove {_hookType} hook", _ToString(), 146);
                    if (!isActivated)
                    {
                        _dispatcher?.Dispose();
                        _dispatcher = null;
                        return;
                    }
                }

                if (isActivated)
                {
                    _dispatcher = _dispatcher ?? SharedDispatchers.GetSharedDispatcher($"LowLevelHookWatchdog [{_hookType}]", _ToString(), false);
                    _dispatcher.Invoke(Hook, $"LowLevelHookWatchdog [{_hookType}]", $"Set {_hookType} hook", _ToString(), 167);
                }
            }
        }

        private void UnhookHook()
        {
            if (_hook != null)
            {
                _hook.Dispose();
                _hook = null;
            }
        }

        private void Hook()
        {
            _hookProcDelegate = HookProcInternal;
            _hook = NativeMethods.SetHook(_hookType, _hookProcDelegate);
        }

        #endregion
    }
}
