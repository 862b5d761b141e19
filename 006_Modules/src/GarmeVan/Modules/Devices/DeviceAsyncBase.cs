/*
 * Base class for devices whose start and stop work is asynchronous. It seals the root's internal
 * start and stop hooks and forwards them to abstract OnStart and OnStop methods that return tasks.
 */
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    public abstract class DeviceAsyncBase : DeviceBaseRoot
    {
        protected DeviceAsyncBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }

        protected sealed override Task OnStartInternalAsync() => this.OnStart();
        protected abstract Task OnStart();
        protected sealed override Task OnStopInternalAsync() => this.OnStop();
        protected abstract Task OnStop();
    }
}
