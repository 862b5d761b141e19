namespace GarmeVan.Magnifier
{
    /// <summary>Win32 window styles and class names of the magnifier's host window and control.</summary>
    internal static class Native
    {
        public const int WS_EX_TOPMOST = 0x00000008;
        public const int WS_POPUP = unchecked((int)0x80000000);
        public const int WS_THICKFRAME = 0x00040000;
        public const int WS_SYSMENU = 0x00080000;
        public const int WS_MAXIMIZEBOX = 0x00010000;
        public const int WS_CLIPCHILDREN = 0x02000000;

        /// <summary>The window class of the magnifier control (registered by magnification.dll).</summary>
        public const string WC_MAGNIFIER = "Magnifier";

        /// <summary>The window class this process registers for the lens host window.</summary>
        public const string WC_MAGNIFIERWINDOW = "GarmeVanMagnifierWindow";
    }
}
