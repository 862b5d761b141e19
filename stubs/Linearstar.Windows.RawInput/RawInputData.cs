// Stand-in for the Linearstar.Windows.RawInput package (not served by NuGet here): the keyboard and
// mouse raw-input records (user32 RAWKEYBOARD / RAWMOUSE) as GarmeVan reads them.
using Linearstar.Windows.RawInput.Native;

namespace Linearstar.Windows.RawInput
{
    public abstract partial class RawInputData
    {
    }

    public class RawInputKeyboardData : RawInputData
    {
        public RawInputKeyboardData(RawKeyboard keyboard) => Keyboard = keyboard;

        public RawKeyboard Keyboard { get; }
    }

    public class RawInputMouseData : RawInputData
    {
        public RawInputMouseData(RawMouse mouse) => Mouse = mouse;

        public RawMouse Mouse { get; }
    }
}

namespace Linearstar.Windows.RawInput.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>RAWKEYBOARD</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RawKeyboard
    {
        private readonly ushort scanCode;
        private readonly RawKeyboardFlags flags;
        private readonly ushort reserved;
        private readonly ushort virtualKey;
        private readonly uint message;
        private readonly uint extraInformation;

        public RawKeyboard(ushort scanCode, RawKeyboardFlags flags, ushort virtualKey, uint message, uint extraInformation)
        {
            this.scanCode = scanCode;
            this.flags = flags;
            reserved = 0;
            this.virtualKey = virtualKey;
            this.message = message;
            this.extraInformation = extraInformation;
        }

        public int ScanCode => scanCode;
        public RawKeyboardFlags Flags => flags;
        public int VirutalKey => virtualKey;
        public uint WindowMessage => message;
        public uint ExtraInformation => extraInformation;
    }

    [Flags]
    public enum RawKeyboardFlags : ushort
    {
        None = 0,
        Up = 1,
        KeyE0 = 2,
        KeyE1 = 4,
    }

    /// <summary>RAWMOUSE</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RawMouse
    {
        private readonly RawMouseFlags flags;
        private readonly RawMouseButtonFlags buttons;
        private readonly short buttonData;
        private readonly uint rawButtons;
        private readonly int lastX;
        private readonly int lastY;
        private readonly uint extraInformation;

        public RawMouse(RawMouseFlags flags, RawMouseButtonFlags buttons, short buttonData, uint rawButtons, int lastX, int lastY, uint extraInformation)
        {
            this.flags = flags;
            this.buttons = buttons;
            this.buttonData = buttonData;
            this.rawButtons = rawButtons;
            this.lastX = lastX;
            this.lastY = lastY;
            this.extraInformation = extraInformation;
        }

        public RawMouseFlags Flags => flags;
        public RawMouseButtonFlags Buttons => buttons;
        public int ButtonData => buttonData;
        public uint RawButtons => rawButtons;
        public int LastX => lastX;
        public int LastY => lastY;
        public uint ExtraInformation => extraInformation;
    }

    [Flags]
    public enum RawMouseFlags : ushort
    {
        None = 0,
        MoveAbsolute = 1,
        VirtualDesktop = 2,
        AttributesChanged = 4,
    }

    [Flags]
    public enum RawMouseButtonFlags : ushort
    {
        None = 0,
    }
}
