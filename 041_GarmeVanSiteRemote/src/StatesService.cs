using System;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote;

public sealed class StatesService : HttpServiceClientBase, IStatesService
{
    public async Task<ConnectionToServerState> WhenConnectionToServerCompleted()
    {
        var methodUrl = new Uri(BaseHostUrl, $"api/states/WhenConnectionToServerCompleted");
        while (true)
        {
            var state = await ExecuteFunctionAsync(() => HttpClient.GetFromJsonAsync<ConnectionToServerState>(methodUrl)).ConfigureAwait(false);

            if (state.IsConnected && state.IsSynchronizationFinished)
            {
                return state;
            }
            if (state.IsConnectionFailed)
            {
                return state;
            }
            await Task.Delay(100).ConfigureAwait(false);
        }
    }
}
