/*
 * Maps a Tinkerforge device class to its DeviceType by reading the class's public static
 * DEVICE_IDENTIFIER field through reflection and unboxing it as an int.
 */
using System.Reflection;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge
{
    internal static class DeviceTypeHelper
    {
        public static DeviceType GetDeviceType<TTinkerforgeDevice>()
           where TTinkerforgeDevice : Device
        {
            return (DeviceType)(int)typeof(TTinkerforgeDevice)
                .GetField("DEVICE_IDENTIFIER", BindingFlags.Static | BindingFlags.Public)
                .GetValue(null);
        }
    }
}
