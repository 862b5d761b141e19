/*
 * Marks a class with the device type string it handles; it can only be applied to classes.
 */
using System;

namespace GarmeVan.Modules.Contracts.Devices
{
	[AttributeUsage(AttributeTargets.Class)]
	public class DeviceAttribute : Attribute
	{
		public readonly string DeviceType;

		public DeviceAttribute(string deviceType)
		{
			DeviceType = deviceType;
		}
	}
}
