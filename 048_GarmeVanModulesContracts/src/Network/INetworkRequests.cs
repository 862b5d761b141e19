using System.Net;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Network
{
    /// <summary>HTTP requests made by the runtime for its callers.</summary>
    [RPC("garmeVan.network.requests")]
    public interface INetworkRequests
    {
        [RPC]
        INetworkRequest CreateRequest(string url);

        [RPC]
        Task<NetworkResponse> FetchBuffer(string url, NetworkFetchOptions options = null);

        [RPC]
        Task<NetworkResponse> FetchText(string url, NetworkFetchOptions options = null);
    }

    [RPC("garmeVan.network.request")]
    public interface INetworkRequest : IRPCLifeTimeAwareInstance
    {
        [RPC] string Method { get; set; }
        [RPC] string ConnectionGroupName { get; set; }
        [RPC] NetworkRequestCredentials Credentials { get; set; }
        [RPC] bool UseDefaultCredentials { get; set; }
        [RPC] bool PreAuthenticate { get; set; }
        [RPC] int Timeout { get; set; }
        [RPC] bool KeepAlive { get; set; }
        [RPC] bool AllowAutoRedirect { get; set; }
        [RPC] bool AllowWriteStreamBuffering { get; set; }
        [RPC] bool AllowReadStreamBuffering { get; set; }
        [RPC] bool Pipelined { get; set; }
        [RPC] bool UnsafeAuthenticatedConnectionSharing { get; set; }
        [RPC] bool SendChunked { get; set; }
        [RPC] DecompressionMethods AutomaticDecompression { get; set; }

        [RPC]
        void SetBufferContent(string contentType, byte[] content);

        [RPC]
        void SetTextContent(string contentType, string content, string contentEncoding);

        [RPC]
        Task<NetworkResponse> GetBufferResponseAsync();

        [RPC]
        Task<NetworkResponse> GetTextResponseAsync();
    }
}
