/*
 * Keeps named keyboard shortcuts and key-blocking filters, and turns input sources on and off as
 * they are needed. Simple shortcuts are matched on key-down events from the keyboard device
 * object, which stays subscribed while any shortcut exists. Block filters install a low-level
 * keyboard hook that drops matching keys. Advanced shortcuts install a second hook that routes
 * each key event, by its source device id, to the shortcuts bound to that device. One lock object
 * guards filter, hook and device state, and each activator returns early when the requested state
 * already holds, so add and remove paths can call them freely.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using JsonRPC;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.RawInput;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Devices;
using Vanara.PInvoke;

namespace GarmeVan.Modules.Input
{
    public class Keyboard : IKeyboard, IDisposable
    {
        private readonly IDevices devices;

        private readonly Contracts.Logger.ILogger logger;

        /// <summary>
        /// IsBlockedKey checks these in order and the first match decides, so an earlier
        /// non-blocking match hides a later blocking one.
        /// </summary>
        private readonly List<BlockKeyFilter> activeFilters = new List<BlockKeyFilter>();

        /// <summary>
        /// Keyed by name, so a name belongs to at most one shortcut, simple or advanced;
        /// CheckForShortcut reads it without taking lockObj.
        /// </summary>
        private readonly ConcurrentDictionary<string, ShortcutBase> shortcuts = new ConcurrentDictionary<string, ShortcutBase>();

        private readonly IActivityTracker activityTracker;

        private readonly IMessageHandler messageHandler;

        /// <summary>
        /// Guards activeFilters, both watchdog fields and keyDev, and is also held while advanced
        /// shortcuts handle a key event.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Non-null exactly while the advanced hook is installed; only LowLevelHookWatchdogAdvanced
        /// sets or clears it.
        /// </summary>
        private LowLevelHookWatchdog hookWdAdvanced;

        /// <summary>
        /// Non-null exactly while the filter hook is installed; only LowLevelHookWatchdog sets or
        /// clears it.
        /// </summary>
        private LowLevelHookWatchdog hookWdSimple;

        /// <summary>
        /// Non-null exactly while Device_DataGenerated is subscribed to the device's DataGenerated
        /// event.
        /// </summary>
        private Devices.Keyboard keyDev;

        public BlockKeyFilter[] Filters
        {
            get
            {
                lock (lockObj)
                {
                    // Returns a copy, so callers can enumerate it while filters are being added or
                    // removed.
                    return activeFilters.ToArray();
                }
            }
        }

        public IShortcut[] Shortcuts => shortcuts.Values.ToArray();

        public Keyboard(IMessageHandler messageHandler, IDevices devices, Contracts.Logger.ILogger logger, IActivityTracker activityTracker)
        {
            this.messageHandler = messageHandler;
            this.devices = devices;
            this.logger = logger;
            this.activityTracker = activityTracker;
        }

        /// <summary>
        /// Each activator returns early when its part is already off, so calling Dispose more than
        /// once does nothing further.
        /// </summary>
        public void Dispose()
        {
            lock (lockObj)
            {
                LowLevelHookWatchdog(watchdogActive: false);
                LowLevelHookWatchdogAdvanced(watchdogActive: false);
                KeyDeviceActivator(activate: false);
            }
        }

        public void AddFilter(BlockKeyFilter filter)
        {
            lock (lockObj)
            {
                activeFilters.Add(filter);
                // Only the first filter installs the hook; later calls return early because the
                // hook already exists.
                LowLevelHookWatchdog(watchdogActive: true);
            }
        }

        public void RemoveFilter(BlockKeyFilter filter)
        {
            lock (lockObj)
            {
                // Removes the first stored entry equal to filter, and keeps the hook while at
                // least one filter remains.
                activeFilters.Remove(activeFilters.FirstOrDefault(a => a.Equals(filter)));
                LowLevelHookWatchdog(activeFilters.Count > 0);
            }
        }

        public void ClearFilters()
        {
            lock (lockObj)
            {
                activeFilters.Clear();
                LowLevelHookWatchdog(activeFilters.Count > 0);
            }
        }

        public IShortcut GetShortcut(string name)
        {
            // An unknown name leaves value null, so null is returned.
            shortcuts.TryGetValue(name, out var value);
            return value;
        }

        public IShortcut AddShortcut(string name, BaseKeyFilter filter)
        {
            // The shortcut is built before the name is checked; on a duplicate name it is
            // discarded and InvalidOperationException is thrown, so the old one must be removed
            // first.
            Shortcut shortcut = new Shortcut(name, filter, this);
            if (shortcuts.TryAdd(name, shortcut))
            {
                // The first shortcut of any kind subscribes to the keyboard device.
                KeyDeviceActivator(activate: true);
                logger.Debug($"Added {shortcut}");
                messageHandler?.RegisterInstance(shortcut);
            }
            else
            {
                throw new InvalidOperationException("Can't Add Shortcut");
            }
            return shortcut;
        }

        public IShortcut AddAdvancedShortcut(string name, VirtualKeyFilter[] keys, string[] deviceIdentifiers)
        {
            AdvancedShortcut shortcut = new AdvancedShortcut(name, keys, deviceIdentifiers, this);
            if (shortcuts.TryAdd(name, shortcut))
            {
                KeyDeviceActivator(activate: true);
                // Advanced shortcuts also need their own hook, because they decide per key event
                // whether to swallow it.
                LowLevelHookWatchdogAdvanced(watchdogActive: true);
                logger.Debug($"Added {shortcut}");
                messageHandler?.RegisterInstance(shortcut);
            }
            else
            {
                throw new InvalidOperationException("Can't Add Shortcut");
            }
            return shortcut;
        }

        public void RemoveShortcut(IShortcut shortcut)
        {
            // Removal goes by name, so any shortcut object with the same name removes the stored
            // one.
            if (shortcuts.TryRemove(shortcut.Name, out ShortcutBase value))
            {
                logger.Debug($"Removed shortcut '{shortcut}'");
                messageHandler?.UnregisterInstance(shortcut);
                lock (lockObj)
                {
                    // The device subscription stays while any shortcut remains, but the advanced
                    // hook stays only while an advanced one remains.
                    KeyDeviceActivator(shortcuts.Count > 0);
                    LowLevelHookWatchdogAdvanced(shortcuts.Values.Any(a => a.IsAdvanced));
                }
            }
        }

        private void Device_DataGenerated(ISensor sender, KeyInput key)
        {
            CheckForShortcut(key);
        }

        private bool IsBlockedKey(KeyInput key)
        {
            lock (lockObj)
            {
                BlockKeyFilter blockKeyFilter = activeFilters.FirstOrDefault(a => a.IsMatching(key));
                return blockKeyFilter != null && blockKeyFilter.Block;
            }
        }

        private void CheckForShortcut(KeyInput key)
        {
            // Only key-down events fire shortcuts, and one key event fires every simple shortcut
            // whose filter matches it.
            if (!key.IsKeyDown)
            {
                return;
            }
            foreach (KeyValuePair<string, ShortcutBase> shortcut in shortcuts)
            {
                ShortcutBase value = shortcut.Value;
                if (!value.IsAdvanced && value.KeyFilter.IsMatching(key))
                {
                    value.FireActivated();
                }
            }
        }

        /// <summary>
        /// Returns 1 for a key event matched by a blocking filter and null for every other event,
        /// including messages that are not key messages.
        /// </summary>
        private IntPtr? GlobalLowLevelHookProc(User32.SafeHHOOK hook, int code, IntPtr wParam, IntPtr lParam)
        {
            User32.KBDLLHOOKSTRUCT hookStructure = Marshal.PtrToStructure<User32.KBDLLHOOKSTRUCT>(lParam);
            User32.WindowMessage windowMessage = (User32.WindowMessage)(int)wParam;
            switch (windowMessage)
            {
                case User32.WindowMessage.WM_KEYDOWN:
                case User32.WindowMessage.WM_KEYUP:
                case User32.WindowMessage.WM_SYSKEYDOWN:
                case User32.WindowMessage.WM_SYSKEYUP:
                    {
                        bool isKeyDown = windowMessage == User32.WindowMessage.WM_KEYDOWN || windowMessage == User32.WindowMessage.WM_SYSKEYDOWN;
                        User32.VK vKey = (User32.VK)hookStructure.vkCode;
                        // Ctrl and Shift come from the live async key state, where high bit 0x8000
                        // means the key is down now. Alt comes from the hook's own flags, where
                        // bit 0x20 is LLKHF_ALTDOWN.
                        bool isCtrl = (User32Compatibility.GetAsyncKeyState((int)User32.VK.VK_CONTROL) & 0x8000) != 0;
                        bool isShift = (User32Compatibility.GetAsyncKeyState((int)User32.VK.VK_SHIFT) & 0x8000) != 0;
                        bool isAlt = ((int)hookStructure.flags & 0x20) == 32;
                        // MAPVK_VK_TO_CHAR sets the top bit for dead keys, so masking it off
                        // leaves only the character code; a key with no character gives 0.
                        char keyChar = Convert.ToChar(User32.MapVirtualKey((uint)vKey, User32.MAPVK.MAPVK_VK_TO_CHAR) & 0x7FFFFFFFu);
                        KeyInput key = new KeyInput((GarmeVan.Common.VirtualKey)vKey, hookStructure.scanCode, keyChar, isAlt, isCtrl, isShift, isKeyDown);
                        if (IsBlockedKey(key))
                        {
                            // Reported on a pool thread, so the hook callback returns without
                            // waiting on the activity tracker.
                            HintUserActivity();
                            return new IntPtr(1);
                        }
                        break;
                    }
            }
            return null;
        }

        private void HintUserActivity()
        {
            Task.Run(delegate
            {
                activityTracker.SetUserActive();
            });
        }

        private IntPtr? GlobalLowLevelHookProcAdvanced(User32.SafeHHOOK hook, int code, IntPtr wParam, IntPtr lParam)
        {
            User32.KBDLLHOOKSTRUCT hookStructure = Marshal.PtrToStructure<User32.KBDLLHOOKSTRUCT>(lParam);
            // The event's extra-info value is read as the source device id, and only its low 32
            // bits are kept.
            uint inputDeviceId = (uint)hookStructure.dwExtraInfo.ToInt64();
            User32.WindowMessage windowMessage = (User32.WindowMessage)(int)wParam;
            switch (windowMessage)
            {
                case User32.WindowMessage.WM_KEYDOWN:
                case User32.WindowMessage.WM_KEYUP:
                case User32.WindowMessage.WM_SYSKEYDOWN:
                case User32.WindowMessage.WM_SYSKEYUP:
                    {
                        bool eatKey = false;
                        GarmeVan.Common.VirtualKey virtualKey = (GarmeVan.Common.VirtualKey)hookStructure.vkCode;
                        bool isKeyDown = windowMessage == User32.WindowMessage.WM_KEYDOWN || windowMessage == User32.WindowMessage.WM_SYSKEYDOWN;
                        lock (lockObj)
                        {
                            // Only advanced shortcuts bound to this device id are offered the
                            // event. For example, a key whose extra info is 7 reaches the
                            // shortcuts where MatchesDeviceId(7) is true.
                            AdvancedShortcut[] shortcutsToCheck = shortcuts.Values.Where(a => a.IsAdvanced && a.MatchesDeviceId(inputDeviceId)).Select(a => (AdvancedShortcut)a).ToArray();
                            // The key is swallowed if any of these shortcuts is still eating keys,
                            // even when none claims this event. Every one of them still receives
                            // the event, so each keeps its own key state.
                            eatKey = shortcutsToCheck.Any(a => a.HasPressedKeysEatingRemaining());
                            foreach (AdvancedShortcut advancedShortcut in shortcutsToCheck)
                            {
                                if (isKeyDown)
                                {
                                    if (advancedShortcut.HandleKeyDown(virtualKey) == AdvancedShortcut.EatKeyResult.Eat)
                                    {
                                        eatKey = true;
                                    }
                                }
                                else if (advancedShortcut.HandleKeyUp(virtualKey) == AdvancedShortcut.EatKeyResult.Eat)
                                {
                                    eatKey = true;
                                }
                            }
                        }
                        if (eatKey)
                        {
                            HintUserActivity();
                            return new IntPtr(1);
                        }
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns early when the requested state already matches whether the hook exists, so
        /// repeated activation or deactivation does nothing.
        /// </summary>
        private void LowLevelHookWatchdog(bool watchdogActive)
        {
            lock (lockObj)
            {
                if (watchdogActive == (hookWdSimple != null))
                {
                    return;
                }
                if (watchdogActive)
                {
                    logger.Verbose("Activating low level hook watchdog");
                    hookWdSimple = new LowLevelHookWatchdog(User32.HookType.WH_KEYBOARD_LL, GlobalLowLevelHookProc);
                    return;
                }
                logger.Verbose("Deactivating low level hook watchdog");
                hookWdSimple.Dispose();
                hookWdSimple = null;
            }
        }

        private void LowLevelHookWatchdogAdvanced(bool watchdogActive)
        {
            lock (lockObj)
            {
                if (watchdogActive == (hookWdAdvanced != null))
                {
                    return;
                }
                if (watchdogActive)
                {
                    hookWdAdvanced = new LowLevelHookWatchdog(User32.HookType.WH_KEYBOARD_LL, GlobalLowLevelHookProcAdvanced);
                    return;
                }
                hookWdAdvanced.Dispose();
                hookWdAdvanced = null;
            }
        }

        private void KeyDeviceActivator(bool activate)
        {
            lock (lockObj)
            {
                if (activate == (keyDev != null))
                {
                    return;
                }
                if (activate)
                {
                    logger.Verbose("Activating Keyboard device");
                    // The device found under the name "Keyboard" is cast to Devices.Keyboard, so a
                    // device of another type makes the cast throw.
                    keyDev = (Devices.Keyboard)devices.FindByName("Keyboard");
                    keyDev.DataGenerated += Device_DataGenerated;
                    return;
                }
                logger.Verbose("Deactivating Keyboard device");
                keyDev.DataGenerated -= Device_DataGenerated;
                keyDev = null;
            }
        }
    }
}
