using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Plugin.Tinkerforge
{
    public interface ITinkerforgeDevice : IDevice
    {
        string Uid { get; }

        DeviceIndentity Identity { get; }
    }
}
