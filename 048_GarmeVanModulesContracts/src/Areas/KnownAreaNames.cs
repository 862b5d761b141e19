/*
 * Supplies fixed area-name constants and builds per-monitor names by formatting an index into a
 * format string held in the shared string table.
 */
namespace GarmeVan.Modules.Contracts.Areas
{
    public static class KnownAreaNames
    {
        public const string PrimaryMonitor = "GarmeVanPrimaryMonitor";
        public const string Main = "GarmeVanMain";
        public const string All = "GarmeVanAll";
        public const string WorkArea = "GarmeVanWorkArea";
        public const string Taskbar = "GarmeVanTaskbar";
        public const string VirtualKeyboard = "GarmeVanVirtualKeyboard";
        public const string WorkAreaReducer = "GarmeVanWorkAreaReducer";

        public static string Monitor(int index)
        {
            // Looked up by id on every call; GetString answers a repeat lookup from its cache when
            // the entry was cached.
            string format = EncryptedStrings.GetString(-9543560);
            int monitorIndex = index;
            return string.Format(format, monitorIndex);
        }
    }
}
