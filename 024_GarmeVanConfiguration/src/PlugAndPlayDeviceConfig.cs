/*
 * Describes one plug-and-play device by caption, class GUID, device ID and hardware ID, all held
 * as unchecked strings, plus a storage flag that starts false.
 */
using System;

namespace GarmeVan.Configuration
{
	public class PlugAndPlayDeviceConfig
	{
		private String caption;
		/// <summary>
		/// Kept as a string, not a Guid, so any text, including null, is accepted without parsing.
		/// </summary>
		private String classGuid;
		private String deviceId;
		private String hardwareId;
		private bool isStorageDevice;

		public String Caption
		{
			get
			{
				return this.caption;
			}
			set
			{
				this.caption = value;
			}
		}
		public String ClassGuid
		{
			get
			{
				return this.classGuid;
			}
			set
			{
				this.classGuid = value;
			}
		}
		public String DeviceId
		{
			get
			{
				return this.deviceId;
			}
			set
			{
				this.deviceId = value;
			}
		}
		public String HardwareId
		{
			get
			{
				return this.hardwareId;
			}
			set
			{
				this.hardwareId = value;
			}
		}
		public bool IsStorageDevice
		{
			get
			{
				return this.isStorageDevice;
			}
			set
			{
				this.isStorageDevice = value;
			}
		}
	}

}
