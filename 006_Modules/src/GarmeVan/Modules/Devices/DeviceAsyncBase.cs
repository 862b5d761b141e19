using System.Threading.Tasks;

namespace GarmeVan.Modules.Devices
{
    public abstract class DeviceAsyncBase : DeviceBaseRoot
    {
        protected sealed override Task OnStartInternalAsync() => this.OnStart();
        protected abstract Task OnStart();
        protected sealed override Task OnStopInternalAsync() => this.OnStop();
        protected abstract Task OnStop();
    }
}
