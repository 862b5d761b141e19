/*
 * Per-device selection: an explicit Uid overrides Position, and '\0' means no Position.
 */
namespace GarmeVan.Plugin.Tinkerforge
{
    public class TinkerforgeDeviceConfiguration
    {
        public string Uid { get; set; }

        public char Position { get; set; }
    }
}
