using System;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Plugin.Teltemex.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TeltemexDeviceAttribute : DeviceAttribute
    {
        public TeltemexDeviceAttribute(string name)
            : base("Teltemex." + name)
        {
        }
    }
}
