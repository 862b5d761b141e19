/*
 * Gives DeviceAsyncBase a typed configuration, read once from the registration data in the
 * constructor and exposed as DeviceConfig.
 */
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    public abstract class DeviceAsyncBase<TDeviceConfig> : DeviceAsyncBase, IDevice<TDeviceConfig>
        where TDeviceConfig : new()
    {
        private readonly TDeviceConfig config;

        protected DeviceAsyncBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container)
        {
            this.config = registrationData.GetConfigAs<TDeviceConfig>();
        }

        public TDeviceConfig DeviceConfig => this.config;
    }
}
