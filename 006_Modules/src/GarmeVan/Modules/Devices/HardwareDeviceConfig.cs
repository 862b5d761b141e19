/*
 * Identifies a hardware device by vendor and product id, with an optional COM port number.
 */
using GarmeVan.Common;

namespace GarmeVan.Modules.Devices
{
	public class HardwareDeviceConfig : IDeviceIdentificator
	{
		public string VendorId { get; set; }
		public string ProductId { get; set; }
		public byte? ComPort { get; set; }
	}
}
