using System.Threading.Tasks;

namespace GarmeVan.Modules.Devices
{
    public abstract class DeviceBase : DeviceBaseRoot
    {
        protected sealed override Task OnStartInternalAsync()
        {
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
