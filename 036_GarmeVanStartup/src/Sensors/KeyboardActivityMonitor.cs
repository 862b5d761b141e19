using System.Collections.Generic;
using GarmeVan.Common.RawInput;

namespace GarmeVan.Startup.Sensors
{
    /// <summary>
    /// Raises <see cref="DataGenerated"/> for each raw keyboard event of this process (047 <see cref="RawInputHandler"/>).
    /// The keyboard driver tags the input of an emulated keyboard with its device id in the extra information.
    /// </summary>
    public sealed class KeyboardActivityMonitor
    {
        private const int VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_LWIN = 0x5B, VK_RWIN = 0x5C;

        private readonly HashSet<int> keysDown = new HashSet<int>();

        public event OnDeviceInputEventHandler DataGenerated;

        public KeyboardActivityMonitor()
        {
            RawInputHandler.Instance.KeyboardDataReceived += OnKeyboardDataReceived;
        }

        internal void OnKeyboardDataReceived(InputKeyboardData data)
        {
            var isUp = (data.Flags & InputKeyboardData.KeyboardFlags.Up) != 0;
            InputModifiers modifiers;
            lock (keysDown)
            {
                if (isUp)
                    keysDown.Remove(data.VirtualKey);
                else
                    keysDown.Add(data.VirtualKey);
                modifiers = new InputModifiers
                {
                    Alt = keysDown.Contains(VK_MENU),
                    Ctrl = keysDown.Contains(VK_CONTROL),
                    Shift = keysDown.Contains(VK_SHIFT),
                    Win = keysDown.Contains(VK_LWIN) || keysDown.Contains(VK_RWIN)
                };
            }

            var isDigitOrLetter = (data.VirtualKey >= '0' && data.VirtualKey <= '9') || (data.VirtualKey >= 'A' && data.VirtualKey <= 'Z');
            DataGenerated?.Invoke(new DeviceInputInfo
            {
                DeviceId = data.ExtraInformation,
                ScanCode = data.ScanCode,
                KeyCode = data.VirtualKey,
                Character = isDigitOrLetter ? (char)data.VirtualKey : '\0',
                Event = isUp ? DeviceInputInfoEvent.KeyUp : DeviceInputInfoEvent.KeyDown,
                Modifiers = modifiers
            });
        }
    }
}
