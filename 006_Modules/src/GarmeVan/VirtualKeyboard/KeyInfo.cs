using System;
using System.Text;
using GarmeVan.Common;

namespace GarmeVan.VirtualKeyboard
{
    /// <summary>
    /// One key of the physical keyboard under a keyboard layout: its virtual key, scan code and the characters it
    /// types with each modifier (read from the layout through ToUnicodeEx).
    /// </summary>
    public class KeyInfo
    {
        private const int VkShift = 0x10, VkControl = 0x11, VkMenu = 0x12, VkCapital = 0x14, VkNumLock = 0x90, VkScroll = 0x91;
        private const uint MapVkToVsc = 0, MapVscToVk = 1;

        public KeyInfo(ushort scanCode, IntPtr? keyboardLayout)
        {
            KeyboardLayout = keyboardLayout ?? GetKeyboardLayoutOfForegroundThread();
            ScanCode = scanCode;
            VirtualKey = (VirtualKey)NativeMethods.MapVirtualKeyEx(scanCode, MapVscToVk, KeyboardLayout);
        }

        public KeyInfo(VirtualKey virtualKey, IntPtr? keyboardLayout)
        {
            KeyboardLayout = keyboardLayout ?? GetKeyboardLayoutOfForegroundThread();
            VirtualKey = virtualKey;
            ScanCode = (ushort)NativeMethods.MapVirtualKeyEx((uint)virtualKey, MapVkToVsc, KeyboardLayout);
        }

        public VirtualKey VirtualKey { get; }

        public ushort ScanCode { get; }

        /// <summary>The layout the labels are read from.</summary>
        public IntPtr KeyboardLayout { get; set; }

        public bool IsModifier
        {
            get
            {
                switch ((int)VirtualKey)
                {
                    case VkShift: case VkControl: case VkMenu:
                    case 0xA0: case 0xA1: case 0xA2: case 0xA3: case 0xA4: case 0xA5:
                    case 0x5B: case 0x5C: case 0x5D:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool HasLedIndicator => (int)VirtualKey == VkCapital || (int)VirtualKey == VkNumLock || (int)VirtualKey == VkScroll;

        public bool IsLedIndicatorOn => HasLedIndicator && (NativeMethods.GetKeyState((int)VirtualKey) & 1) == 1;

        /// <summary>The character the key types without modifiers, if it types one.</summary>
        public string Symbol => BaseLabel;

        public bool IsSymbol => !string.IsNullOrEmpty(Symbol) && !char.IsControl(Symbol[0]);

        public string BaseLabel => Translate(false, false, false, true);

        public string CapsLockLabel => Translate(false, false, true, true);

        public string ShiftLabel => Translate(true, false, false, true);

        public string AltGrLabel => Translate(false, true, false, true);

        public string ShiftAltGrLabel => Translate(true, true, false, true);

        /// <summary>What a key of the number pad types while Num Lock is off (null where it types the same).</summary>
        public string NoNumLockSymbol
        {
            get
            {
                var withoutNumLock = Translate(false, false, false, false);
                return withoutNumLock == BaseLabel ? null : withoutNumLock;
            }
        }

        public static IntPtr GetKeyboardLayoutOfForegroundThread()
        {
            var thread = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out _);
            return NativeMethods.GetKeyboardLayout(thread);
        }

        private string Translate(bool shift, bool altGr, bool capsLock, bool numLock)
        {
            var state = new byte[256];
            if (shift)
                state[VkShift] = 0x80;
            if (altGr)
                state[VkControl] = state[VkMenu] = 0x80;
            if (capsLock)
                state[VkCapital] = 0x01;
            if (numLock)
                state[VkNumLock] = 0x01;

            var buffer = new StringBuilder(8);
            // flag 4: do not change the keyboard state (dead keys stay pending elsewhere)
            var count = NativeMethods.ToUnicodeEx((uint)VirtualKey, ScanCode, state, buffer, buffer.Capacity, 4, KeyboardLayout);
            if (count == 0)
                return null;
            return buffer.ToString(0, Math.Abs(count));
        }
    }
}
