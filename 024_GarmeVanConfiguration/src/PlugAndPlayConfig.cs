/*
 * Pairs a DisallowedPlugAndPlayDeviceType value with a logging flag. With no constructor, both
 * start at their type defaults, so LogDeviceChanges begins false.
 */
namespace GarmeVan.Configuration
{
	public class PlugAndPlayConfig
	{
		private DisallowedPlugAndPlayDeviceType disallowedDevices;
		private bool logDeviceChanges;

		public DisallowedPlugAndPlayDeviceType DisallowedDevices
		{
			get
			{
				return this.disallowedDevices;
			}
			set
			{
				this.disallowedDevices = value;
			}
		}
		public bool LogDeviceChanges
		{
			get
			{
				return this.logDeviceChanges;
			}
			set
			{
				this.logDeviceChanges = value;
			}
		}
	}

}
