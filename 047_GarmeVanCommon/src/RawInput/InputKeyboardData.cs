using System;
using System.Security.Permissions;
using System.Xml.Serialization;
using Linearstar.Windows.RawInput;
using Linearstar.Windows.RawInput.Native;
using Vanara.PInvoke;

namespace GarmeVan.Common.RawInput
{
    public class InputKeyboardData
    {
        #region Properties
        public int ScanCode { get; set; }

        [Flags]
        public enum KeyboardFlags : ushort
        {
            None = 0x0000,
            Up = 0x0001,
            KeyE0 = 0x0002,
            KeyE1 = 0x0004
        }

        public KeyboardFlags Flags { get; set; }

        public int VirtualKey { get; set; }

        public uint WindowMessage { get; set; }

        public uint ExtraInformation { get; set; }
        #endregion

        #region Constructor

        public InputKeyboardData()
        {
        }

        public InputKeyboardData(RawInputKeyboardData data)
        {
            ScanCode = data.Keyboard.ScanCode;
            Flags = (KeyboardFlags)data.Keyboard.Flags;
            VirtualKey = data.Keyboard.VirutalKey;
            WindowMessage = data.Keyboard.WindowMessage;
            ExtraInformation = data.Keyboard.ExtraInformation;
        }
        #endregion

        #region Other Methods

        public VirtualKey AdjustedVirtualKey
        {
            get
            {
                 var isE0BitSet = ((Flags & KeyboardFlags.KeyE0) == KeyboardFlags.KeyE0);
                 var virtualKey = (VirtualKey)(short)VirtualKey;

                 switch (virtualKey)
                 {
                     case GarmeVan.Common.VirtualKey.Control:
                         virtualKey = isE0BitSet ? GarmeVan.Common.VirtualKey.RightControl : GarmeVan.Common.VirtualKey.LeftControl;
                         break;
                     case GarmeVan.Common.VirtualKey.Menu:
                         virtualKey = isE0BitSet ? GarmeVan.Common.VirtualKey.RightMenu : GarmeVan.Common.VirtualKey.LeftMenu;
                         break;
                     case GarmeVan.Common.VirtualKey.Shift:
                         virtualKey = ((short) ScanCode == 0x36) ? GarmeVan.Common.VirtualKey.RightShift : GarmeVan.Common.VirtualKey.LeftShift;
                         break;
                 }

                 return virtualKey;
                }
        }

        #endregion
    }
}
