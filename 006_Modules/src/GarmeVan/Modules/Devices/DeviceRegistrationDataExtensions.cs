/*
 * Converts a registration's untyped Config into a requested type. A JObject is deserialized with
 * the shared default serializer, any other non-null object is cast directly, and null yields a new
 * default instance.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Devices;
using System;

namespace GarmeVan.Modules.Devices
{
	public static class DeviceRegistrationDataExtensions
	{
		public static TDeviceConfig GetConfigAs<TDeviceConfig>(this DeviceRegistrationData that) where TDeviceConfig : new()
		{
			JObject jobject;
			if ((jobject = (that.Config as JObject)) == null)
			{
				if (that.Config != null)
				{
					// A non-null Config of an incompatible type makes this cast throw
					// InvalidCastException.
					return (TDeviceConfig)that.Config;
				}
				return (TDeviceConfig)Activator.CreateInstance(typeof(TDeviceConfig));
			}
			else
			{
				return (TDeviceConfig)jobject.ToObject(typeof(TDeviceConfig), JsonSerializerHelper.DefaultSerializer);
			}
		}
	}
}
