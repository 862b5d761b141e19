/*
 * Synchronous counterpart of DeviceAsyncBase. Its sealed hooks call the abstract void OnStart or
 * OnStop and then return an already completed task.
 */
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    public abstract class DeviceBase : DeviceBaseRoot
    {
        protected DeviceBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }

        protected sealed override Task OnStartInternalAsync()
        {
            // The hook is not async, so an exception thrown by OnStart escapes directly from the
            // call instead of being stored in a returned task.
            this.OnStart();
            return Task.CompletedTask;
        }

        protected abstract void OnStart();
        protected sealed override Task OnStopInternalAsync()
        {
            this.OnStop();
            return Task.CompletedTask;
        }

        protected abstract void OnStop();
    }
}
