namespace GarmeVan.Modules.PlugAndPlay
{
    /// <summary>Device interface class GUIDs used for device notifications.</summary>
    public static class MachineGUIDs
    {
        /// <summary>The HID device interface class.</summary>
        public const string GUID_ID_0094 = "4d1e55b2-f16f-11cf-88cb-001111000030";
    }
}
