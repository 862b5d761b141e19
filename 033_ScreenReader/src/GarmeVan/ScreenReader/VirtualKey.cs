namespace GarmeVan.ScreenReader
{
    /// <summary>
    /// Win32 virtual-key codes (the vkCode of a low-level keyboard hook).
    /// </summary>
    public enum VirtualKey
    {
        Return = 0x0D,
        Capital = 0x14,
        Space = 0x20,
        Left = 0x25,
        Right = 0x27,
        LeftShift = 0xA0,
        RightShift = 0xA1,
        LeftControl = 0xA2,
        RightControl = 0xA3,
        RightMenu = 0xA5,
    }
}
