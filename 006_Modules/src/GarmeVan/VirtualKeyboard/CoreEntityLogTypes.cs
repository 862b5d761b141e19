using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.VirtualKeyboard
{
    /// <summary>Log types of the virtual keyboard's entries.</summary>
    public static class CoreEntityLogTypes
    {
        public const LogType UI_VIRTUALKEYBOARD = LogType.GarmeVanGeneric;
    }
}
