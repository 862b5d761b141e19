/*
 * Turns keystrokes that carry a marker value into sensor data. A low-level keyboard hook sees
 * every keystroke, but it only takes and consumes those whose extra-info value equals the
 * configured device id. On key-down the hook translates the key to text against a private modifier
 * state table, then queues the key to a shared utility dispatcher. The dispatcher buffers keys
 * until a termination key arrives, the timeout is zero, or the input timer fires after a pause.
 * DispatchKeys then joins the buffered text and raises one data event. OnStop releases what
 * OnStart created: the dispatcher, the hook and the timer.
 */
using DryIoc;
using JsonRPC;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.RawInput;
using GarmeVan.Modules.Contracts.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using Vanara.PInvoke;
using User32 = Vanara.PInvoke.User32;

namespace GarmeVan.Modules.Devices
{
    [RPC("garmeVan.io.devices.device.emulatedKeyboard")]
    [Device("EmulatedKeyboard")]
    public class EmulatedKeyboard : SensorBase<EmulatedKeyboardConfig, EmulatedKeyboardSensorData>, IDisposable
    {
        /// <summary>
        /// Keyboard state passed to ToUnicodeEx, indexed by virtual-key code. The value 255 sets
        /// both the pressed (high) bit and the toggle (low) bit. It is updated only on the hook
        /// thread.
        /// </summary>
        private readonly byte[] keyState = new byte[256];
        /// <summary>
        /// Keys buffered since the last flush. The list is touched only from work queued to the
        /// shared dispatcher.
        /// </summary>
        private readonly List<EmulatedKey> keys = new List<EmulatedKey>();
        private LowLevelHookWatchdog watchdog;
        /// <summary>
        /// Guards only the timer field, which the hook path, the dispatcher and OnStop all reach.
        /// </summary>
        private readonly object syncRoot = new object();
        private SharedDispatcher sharedDispatcher;
        private System.Timers.Timer inputTimer;

        public EmulatedKeyboard(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        private static readonly IntPtr WM_HOTKEY_HANDLED = new IntPtr(1);

        protected override void OnStart()
        {
            sharedDispatcher = KnownSharedDispatchers.Utility("GarmeVan.Devices.Emulators.Utility");
            if (!DeviceConfig.DeviceId.HasValue)
            {
                // The generated id is written back into the config, so the hook compares against
                // it from then on.
                DeviceConfig.DeviceId = DeviceHelper.GenerateDeviceId(DeviceConfig);
            }

            // The timer exists only for a positive timeout. With zero, each key flushes at once.
            // With a negative value, keys flush only on the termination key.
            if (DeviceConfig.WaitForInputTimeoutInMilliseconds > 0)
            {
                lock (syncRoot)
                {
                    inputTimer = new System.Timers.Timer();
                    inputTimer.Interval = DeviceConfig.WaitForInputTimeoutInMilliseconds;
                    inputTimer.Elapsed += InputTimer_Elapsed;
                }
            }

            watchdog = new LowLevelHookWatchdog(User32.HookType.WH_KEYBOARD_LL, (hook, code, wParam, lParam) =>
                {
                    var kbdLlHookStructure = Marshal.PtrToStructure<User32.KBDLLHOOKSTRUCT>(lParam);
                    var windowMessage = (User32.WindowMessage)((IntPtr)wParam).ToInt32();

                    // dwExtraInfo is pointer-sized; only its low 32 bits are compared with the
                    // uint device id.
                    var extraInfo = (uint)kbdLlHookStructure.dwExtraInfo.ToInt64();
                    if (IsEmulatedKeystrokeDetected(extraInfo))
                    {
                        switch (windowMessage)
                        {
                            case User32.WindowMessage.WM_KEYDOWN:
                            case User32.WindowMessage.WM_SYSKEYDOWN:
                                OnKeyDown(in kbdLlHookStructure);
                                break;
                            case User32.WindowMessage.WM_KEYUP:
                            case User32.WindowMessage.WM_SYSKEYUP:
                                OnKeyUp(in kbdLlHookStructure);
                                break;
                        }
                        // Every matched keystroke gets this result, whatever its message type.
                        // Unmatched ones get null below.
                        return WM_HOTKEY_HANDLED;
                    }

                    return null;
                }
            );
        }

        protected override void OnStop()
        {
            sharedDispatcher.Dispose();
            watchdog.Dispose();

            lock (syncRoot)
            {
                inputTimer?.Dispose();
                inputTimer = null;
            }
        }

        private void InputTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Before OnStart assigns the dispatcher, a tick has nowhere to send the flush.
            if (sharedDispatcher == null)
            {
                return;
            }
            // Timer ticks arrive on a pool thread. The flush is queued to the dispatcher so the
            // key buffer is only used there.
            sharedDispatcher.InvokeAsync(() => DispatchKeys(), memberName: nameof(InputTimer_Elapsed));
        }

        private bool IsEmulatedKeystrokeDetected(in uint dwExtraInfo)
        {
            return dwExtraInfo == DeviceConfig.DeviceId;
        }

        private void OnKeyDown(in User32.KBDLLHOOKSTRUCT data)
        {
            VirtualKey key = (VirtualKey)data.vkCode;
            uint scanCode = data.scanCode;

            switch (key)
            {
                // Right Alt works as AltGr, so both Ctrl and Alt are marked down to get the AltGr
                // character.
                case VirtualKey.VK_RMENU:
                    keyState[(byte)VirtualKey.VK_CONTROL] = 255;
                    keyState[(byte)VirtualKey.VK_MENU] = 255;
                    break;
                // Left and right Shift map onto the generic Shift entry, and the sided entry is
                // kept clear.
                case VirtualKey.VK_LSHIFT:
                case VirtualKey.VK_RSHIFT:
                    keyState[(byte)VirtualKey.VK_SHIFT] = 255;
                    keyState[(byte)key] = 0;
                    break;
                case VirtualKey.VK_LCONTROL:
                case VirtualKey.VK_RCONTROL:
                    keyState[(byte)VirtualKey.VK_CONTROL] = 255;
                    keyState[(byte)key] = 0;
                    break;
                // Caps Lock flips on each press. Its key-up is ignored, so the toggle lasts
                // between keystrokes.
                case VirtualKey.VK_CAPITAL:
                    if (keyState[(byte)key] == 255)
                    {
                        keyState[(byte)key] = 0;
                    }
                    else
                    {
                        keyState[(byte)key] = 255;
                    }
                    break;
                default:
                    // OEM punctuation keys get their scan code recomputed through MapVirtualKey
                    // and are not marked pressed. Every other key is marked down.
                    if (key >= VirtualKey.VK_OEM_1 && key <= VirtualKey.VK_OEM_CLEAR)
                    {
                        scanCode = User32.MapVirtualKey((uint)key, User32.MAPVK.MAPVK_VK_TO_VSC);
                    }
                    else
                    {
                        keyState[(byte)key] = 255;
                    }
                    break;
            }

            int charCount;
            // Translation happens here, before queuing, so the text uses the modifier state at
            // this keystroke.
            string unicode = ToUnicode(key, scanCode, out charCount);
            // The byte cast limits KeyCode to 0–255.
            var emulatedKey = new EmulatedKey((byte)key, scanCode, unicode);
            // If OnStart has not assigned the dispatcher, the key is dropped.
            sharedDispatcher?.InvokeAsync(() => OnKeyDown(emulatedKey), memberName: nameof(OnKeyDown));
        }

        private string ToUnicode(VirtualKey key, uint scanCode, out int charCount)
        {
            var stringBuilder = new StringBuilder(16);
            // Thread id 0 gives the layout of the current thread, the hook thread.
            var pkl = User32.GetKeyboardLayout(0u);
            charCount = User32Compatibility.ToUnicodeEx((uint)key, scanCode, keyState, stringBuilder, stringBuilder.Capacity, 0u, pkl);
            // Zero means no character, and a negative count marks a dead key; both give null text.
            if (charCount <= 0)
            {
                return null;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Key-ups only clear state in the table; they never produce text.
        /// </summary>
        private void OnKeyUp(in User32.KBDLLHOOKSTRUCT data)
        {
            VirtualKey key = (VirtualKey)data.vkCode;
            switch (key)
            {
                case VirtualKey.VK_CAPITAL:
                    break;
                case VirtualKey.VK_LSHIFT:
                case VirtualKey.VK_RSHIFT:
                    keyState[(byte)VirtualKey.VK_SHIFT] = 0;
                    break;
                case VirtualKey.VK_LCONTROL:
                case VirtualKey.VK_RCONTROL:
                    keyState[(byte)VirtualKey.VK_CONTROL] = 0;
                    break;
                case VirtualKey.VK_RMENU:
                    keyState[(byte)VirtualKey.VK_CONTROL] = 0;
                    keyState[(byte)VirtualKey.VK_MENU] = 0;
                    break;
                default:
                    keyState[(byte)key] = 0;
                    break;
            }
        }

        /// <summary>
        /// Runs on the dispatcher and decides whether to keep the key and whether to flush.
        /// Example: TerminationChar 13, OmitTerminationChar set, timeout 500. Keys A and B are
        /// buffered, each one restarting the timer. Then Return (13) is not added but does flush,
        /// giving Text "AB".
        /// </summary>
        private void OnKeyDown(EmulatedKey emulatedKey)
        {
            bool fireData = false;
            bool addKey = true;

            if (DeviceConfig.TerminationChar.HasValue)
            {
                // The termination value is compared with the virtual-key code, not with the
                // translated character.
                if (emulatedKey.KeyCode == DeviceConfig.TerminationChar)
                {
                    fireData = true;
                    if (DeviceConfig.OmitTerminationChar)
                    {
                        addKey = false;
                    }
                }
            }

            // A zero timeout makes each key flush on its own.
            if (DeviceConfig.WaitForInputTimeoutInMilliseconds == 0)
            {
                fireData = true;
            }

            if (addKey)
            {
                if ((short)emulatedKey.KeyCode == (short)VirtualKey.Return)
                {
                    // The newline is appended to whatever text Return produced, or becomes its
                    // text if there was none, so the joined text keeps line breaks.
                    emulatedKey.Text = emulatedKey.Text is null ? System.Environment.NewLine : emulatedKey.Text + System.Environment.NewLine;
                }

                keys.Add(emulatedKey);
            }

            if (fireData)
            {
                DispatchKeys();
            }
            else
            {
                lock (syncRoot)
                {
                    // Stop then Start resets the interval, so the flush comes one timeout after
                    // the last key.
                    inputTimer?.Stop();
                    inputTimer?.Start();
                }
            }

        }

        private void DispatchKeys()
        {
            lock (syncRoot)
            {
                // Stopping first keeps the timer from firing again for keys this call flushes.
                inputTimer?.Stop();
            }


            // An empty buffer is normal, for example on a tick that follows a termination flush.
            if (keys.Count == 0)
            {
                return;
            }

            StringBuilder wholeText = new StringBuilder();
            // Keys with null text, such as Shift, stay in Keys but add nothing to Text.
            foreach (EmulatedKey key in keys.Where(a => a.Text != null))
            {
                wholeText.Append(key.Text);
            }

            var sensorData = new EmulatedKeyboardSensorData()
            {
                Keys = keys.ToArray(),
                Text = wholeText.ToString()
            };
            // ToArray has already copied the keys, so clearing the buffer does not empty the
            // event's array.
            keys.Clear();
            FireDataGenerated(sensorData);
        }

    }
}
