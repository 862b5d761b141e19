/*
 * Extends the vendor and product identification from DeviceIdentificator with a fixed
 * human-readable description given at construction.
 */
namespace GarmeVan.Common
{
	public class KeyboardDeviceIdentificator : DeviceIdentificator
	{
		private readonly string mDescription;

		public KeyboardDeviceIdentificator(string description, string vendorId, string productId) : base(vendorId, productId)
		{
			mDescription = description;
		}

		public string Description => mDescription;
	}
}
