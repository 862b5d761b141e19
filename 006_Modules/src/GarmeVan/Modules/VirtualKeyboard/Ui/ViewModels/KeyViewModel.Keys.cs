using GarmeVan.Common;

namespace GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels
{
    public partial class KeyViewModel
    {
        private bool IsAltKey() => IsAnyVirtualKey( new[] { VirtualKey.Menu, VirtualKey.LeftMenu } );

        private bool IsAltGrKey() => IsAnyVirtualKey( new[] { VirtualKey.RightMenu } );

        private bool IsShiftKey() => IsAnyVirtualKey( new[] { VirtualKey.Shift, VirtualKey.LeftShift, VirtualKey.RightShift } );

        private bool IsControlKey() => IsAnyVirtualKey( new[] { VirtualKey.Control, VirtualKey.LeftControl, VirtualKey.RightControl } );

        private bool IsWinKey() => IsAnyVirtualKey( new[] { (VirtualKey)0x5B, (VirtualKey)0x5C } );

        private bool IsAppsKey() => IsAnyVirtualKey( new[] { (VirtualKey)0x5D } );

        private bool IsToggleKey() => IsAnyVirtualKey( new[] { VirtualKey.CapsLock, VirtualKey.NumLock, VirtualKey.Scroll } );
    }
}
