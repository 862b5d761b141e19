using System;
using System.Security.Permissions;
using Linearstar.Windows.RawInput;
using Linearstar.Windows.RawInput.Native;

namespace GarmeVan.Common.RawInput
{
    public class InputMouseData
    {
        #region Constructor
        public InputMouseData()
        {
        }

        public InputMouseData(RawInputMouseData data)
        {
            Flags = (MouseFlags)data.Mouse.Flags;
            Buttons = (MouseButtonFlags)data.Mouse.Buttons;
            ButtonData = data.Mouse.ButtonData;
            RawButtons = data.Mouse.RawButtons;
            LastX = data.Mouse.LastX;
            LastY = data.Mouse.LastY;
            ExtraInformation = data.Mouse.ExtraInformation;
        }
        #endregion

        #region Properties
        [Flags]
        public enum MouseFlags : ushort
        {
            None = 0,
            MoveAbsolute = 1, /* Movement is absolute. */
            VirtualDesktop = 2,
            AttributesChanged = 4
        }

        [Flags]
        public enum MouseButtonFlags : ushort
        {
            None = 0,
            LeftButtonDown = 0x0001,
            LeftButtonUp = 0x0002,
            RightButtonDown = 0x0004,
            RightButtonUp = 0x0008,
            MiddleButtonDown = 0x0010,
            MiddleButtonUp = 0x0020,
            Button4Down = 0x0040,
            Button4Up = 0x0080,
            Button5Down = 0x0100,
            Button5Up = 0x0200,
            MouseWheel = 0x0400,
            MouseHorizontalWheel = 0x0800
        }

        public MouseFlags Flags { get; set; }

        public MouseButtonFlags Buttons { get; set; }
        public int ButtonData { get; set; }

        public uint RawButtons { get; set; }

        public int LastX { get; set; }

        public int LastY { get; set; }

        public uint ExtraInformation { get; set; }
        #endregion
    }
}
