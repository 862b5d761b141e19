/*
 * Waits for the monitor server connection by polling the local service's States/ConnectionToServer
 * endpoint, and returns the first state that is either connected with synchronization finished or
 * marked as failed.
 */
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

public sealed class StatesService : HttpServiceClientBase, IStatesService
{
    public StatesService(IRemoteClientPortResolver resolver) : base(resolver)
    {
    }

    public async Task<ConnectionToServerState> WhenConnectionToServerCompleted()
    {
        var methodUrl = new Uri(BaseHostUrl, $"States/ConnectionToServer");
        while (true)
        {
            var state = await ExecuteFunctionAsync(() => HttpClient.GetFromJsonAsync<ConnectionToServerState>(methodUrl)).ConfigureAwait(false);

            if (state.IsConnected && state.IsSynchronizationFinished)
            {
                return state;
            }
            // A failed connection also ends the wait, so callers must check the returned state.
            if (state.IsConnectionFailed)
            {
                return state;
            }
            await Task.Delay(100).ConfigureAwait(false);
        }
    }
}
