using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;

namespace GarmeVan.Plugin.Teltemex
{
	public interface ITeltemexDevice : IDevice
	{
		IPlugin Owner { get; }

		ushort Address { get; }
	}
}
