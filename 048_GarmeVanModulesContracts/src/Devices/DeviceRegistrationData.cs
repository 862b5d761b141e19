/*
 * Describes one device to register: its name, type string, start mode and free-form configuration
 * object.
 */
namespace GarmeVan.Modules.Contracts.Devices
{
	public class DeviceRegistrationData
	{
		public object Config
		{
			get;
			set;
		}

		/// <summary>
		/// Starts true, so errors are logged unless registration turns this off.
		/// </summary>
		public bool LogErrors
		{
			get;
			set;
		} = true;


		public string Name
		{
			get;
			set;
		}

		public DeviceStartMode StartMode
		{
			get;
			set;
		}

		public string Type
		{
			get;
			set;
		}
	}
}
