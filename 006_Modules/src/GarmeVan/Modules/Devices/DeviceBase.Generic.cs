/*
 * Exposes a typed device configuration: the constructor converts the registration's config once
 * through GetConfigAs and stores it, so DeviceConfig returns that same instance every time.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Devices;
using System;

namespace GarmeVan.Modules.Devices
{
	public abstract class DeviceBase<TDeviceConfig> : DeviceBase, IDevice<TDeviceConfig>, IDevice, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable where TDeviceConfig : new()
	{
		protected DeviceBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container)
		{
			// Runs after the base constructor, so any base code reading DeviceConfig still sees
			// its default value.
			this.config = registrationData.GetConfigAs<TDeviceConfig>();
		}

		public TDeviceConfig DeviceConfig
		{
			get
			{
				return this.config;
			}
		}

		private readonly TDeviceConfig config;
	}
}
