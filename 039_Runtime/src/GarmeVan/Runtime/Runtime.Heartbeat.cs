using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Runtime
{
    public sealed partial class Runtime
    {
        /// <summary>Reports the runtime as running every 10 s until the heartbeat timer takes over or the runtime is disposed.</summary>
        private async void StartRuntimeHeartbeatAsync()
        {
            var token = mRuntimeHeartbeatCancellationTokenSource.Token;
            while (!token.IsCancellationRequested && mRuntimeHeartbeat == null)
            {
                if (mMessageClientProvider.IsStarted)
                    mMessageClientProvider.GetProxy<IGarmeVanServiceRuntime>().ReportRuntimeIsRunning();
                try
                {
                    await Task.Delay(10000, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
