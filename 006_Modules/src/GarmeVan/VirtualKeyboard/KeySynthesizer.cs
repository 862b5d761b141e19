using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using GarmeVan.Common;
using static Vanara.PInvoke.User32;

namespace GarmeVan.VirtualKeyboard
{
    public enum KeyAction
    {
        Pressed,
        Released,
        PressedAndReleased,
    }

    /// <summary>The inputs one synthesis would send.</summary>
    public class KeySynthesisBlock
    {
        public KeySynthesisBlock(INPUT[] inputs) => Inputs = inputs;

        public INPUT[] Inputs { get; }
    }

    public class CanSynthesizeEventArgs : EventArgs
    {
        public CanSynthesizeEventArgs(KeySynthesisBlock keySynthesisBlock) => KeySynthesisBlock = keySynthesisBlock;

        public KeySynthesisBlock KeySynthesisBlock { get; }

        /// <summary>Set to false by a handler to veto the synthesis.</summary>
        public bool CanSynthesize { get; set; } = true;
    }

    /// <summary>Sends keys and text as OS input (SendInput), each block first offered to <see cref="CanSynthesize"/>.</summary>
    public class KeySynthesizer
    {
        public static event Action<CanSynthesizeEventArgs> CanSynthesize;

        /// <summary>The keys of the current layout that have a scan code.</summary>
        public KeyInfo[] KeyMap
        {
            get
            {
                var layout = KeyInfo.GetKeyboardLayoutOfForegroundThread();
                return Enumerable.Range(1, 0xFE)
                    .Select(vk => new KeyInfo((VirtualKey)vk, layout))
                    .Where(k => k.ScanCode != 0)
                    .ToArray();
            }
        }

        public bool Synthesize(KeyInfo keyInfo, KeyAction action)
        {
            var inputs = new List<INPUT>();
            if (action != KeyAction.Released)
                inputs.Add(KeyInput(keyInfo, false));
            if (action != KeyAction.Pressed)
                inputs.Add(KeyInput(keyInfo, true));
            return Send(inputs.ToArray());
        }

        public bool Synthesize(string text, KeyAction action)
        {
            var inputs = new List<INPUT>();
            foreach (var c in text ?? string.Empty)
            {
                if (action != KeyAction.Released)
                    inputs.Add(UnicodeInput(c, false));
                if (action != KeyAction.Pressed)
                    inputs.Add(UnicodeInput(c, true));
            }
            return Send(inputs.ToArray());
        }

        private static bool Send(INPUT[] inputs)
        {
            if (inputs.Length == 0)
                return true;
            var args = new CanSynthesizeEventArgs(new KeySynthesisBlock(inputs));
            CanSynthesize?.Invoke(args);
            if (!args.CanSynthesize)
                return false;
            return SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT))) == inputs.Length;
        }

        private static INPUT KeyInput(KeyInfo keyInfo, bool up)
        {
            var input = new INPUT { type = INPUTTYPE.INPUT_KEYBOARD };
            input.ki.wVk = (ushort)keyInfo.VirtualKey;
            input.ki.wScan = keyInfo.ScanCode;
            if (up)
                input.ki.dwFlags |= KEYEVENTF.KEYEVENTF_KEYUP;
            return input;
        }

        private static INPUT UnicodeInput(char c, bool up)
        {
            var input = new INPUT { type = INPUTTYPE.INPUT_KEYBOARD };
            input.ki.wScan = c;
            input.ki.dwFlags = KEYEVENTF.KEYEVENTF_UNICODE | (up ? KEYEVENTF.KEYEVENTF_KEYUP : 0);
            return input;
        }
    }
}
