/*
 * Builds outgoing requests from a URL and an optional options object, then starts either a buffer
 * fetch or a text fetch. Both fetch methods share CreateConfiguredRequest. It creates a fresh
 * request through CreateRequest, copies across only the options that were set, and attaches a body
 * if one is given. No state is kept between calls.
 */
namespace GarmeVan.Modules.Network
{
    public class NetworkRequests : GarmeVan.Modules.Contracts.Network.INetworkRequests
    {
        /// <summary>
        /// Each call builds a new NetworkRequest, and nothing is pooled or reused between calls.
        /// </summary>
        public GarmeVan.Modules.Contracts.Network.INetworkRequest CreateRequest(string url)
        {
            return new GarmeVan.Modules.Network.NetworkRequest(url);
        }

        /// <summary>
        /// The request is configured synchronously, so an exception while building it is thrown
        /// from this call itself. The response task is passed back as is.
        /// </summary>
        public System.Threading.Tasks.Task<GarmeVan.Modules.Contracts.Network.NetworkResponse> FetchBuffer(string url, GarmeVan.Modules.Contracts.Network.NetworkFetchOptions options = null)
        {
            return this.CreateConfiguredRequest(url, options).GetBufferResponseAsync();
        }

        /// <summary>
        /// Takes the same path as FetchBuffer. Only the final read differs, asking for the response
        /// as text.
        /// </summary>
        public System.Threading.Tasks.Task<GarmeVan.Modules.Contracts.Network.NetworkResponse> FetchText(string url, GarmeVan.Modules.Contracts.Network.NetworkFetchOptions options = null)
        {
            return this.CreateConfiguredRequest(url, options).GetTextResponseAsync();
        }

        private GarmeVan.Modules.Contracts.Network.INetworkRequest CreateConfiguredRequest(string url, GarmeVan.Modules.Contracts.Network.NetworkFetchOptions options)
        {
            // A null options argument is treated as an empty NetworkFetchOptions. Every check
            // below then falls through and the request keeps its own defaults.
            options = (options ?? (new GarmeVan.Modules.Contracts.Network.NetworkFetchOptions()));
            GarmeVan.Modules.Contracts.Network.INetworkRequest request = this.CreateRequest(url);
            // Each setting is copied only when it is present: reference options when non-null, and
            // nullable flags and Timeout when HasValue. An unset option therefore never overwrites
            // the request's default.
            if ((options.Method != null))
            {
                request.Method = options.Method;
            }

            if ((options.ConnectionGroupName != null))
            {
                request.ConnectionGroupName = options.ConnectionGroupName;
            }

            if ((options.Credentials != null))
            {
                request.Credentials = options.Credentials;
            }

            if (options.UseDefaultCredentials.HasValue)
            {
                request.UseDefaultCredentials = options.UseDefaultCredentials.Value;
            }

            if (options.PreAuthenticate.HasValue)
            {
                request.PreAuthenticate = options.PreAuthenticate.Value;
            }

            if (options.Timeout.HasValue)
            {
                request.Timeout = options.Timeout.Value;
            }

            if (options.KeepAlive.HasValue)
            {
                request.KeepAlive = options.KeepAlive.Value;
            }

            if (options.AllowAutoRedirect.HasValue)
            {
                request.AllowAutoRedirect = options.AllowAutoRedirect.Value;
            }

            if (options.AllowWriteStreamBuffering.HasValue)
            {
                request.AllowWriteStreamBuffering = options.AllowWriteStreamBuffering.Value;
            }

            if (options.AllowReadStreamBuffering.HasValue)
            {
                request.AllowReadStreamBuffering = options.AllowReadStreamBuffering.Value;
            }

            if (options.Pipelined.HasValue)
            {
                request.Pipelined = options.Pipelined.Value;
            }

            if (options.UnsafeAuthenticatedConnectionSharing.HasValue)
            {
                request.UnsafeAuthenticatedConnectionSharing = options.UnsafeAuthenticatedConnectionSharing.Value;
            }

            if (options.SendChunked.HasValue)
            {
                request.SendChunked = options.SendChunked.Value;
            }

            if (options.AutomaticDecompression.HasValue)
            {
                request.AutomaticDecompression = options.AutomaticDecompression.Value;
            }

            // BufferContent wins over TextContent, so when both are set the text is ignored.
            // ContentType goes to either setter, but ContentEncoding goes only to the text one.
            // With neither body set, no content is attached.
            if ((options.BufferContent != null))
            {
                request.SetBufferContent(options.ContentType, options.BufferContent);
            }
            else
            {
                if ((options.TextContent != null))
                {
                    request.SetTextContent(options.ContentType, options.TextContent, options.ContentEncoding);
                }
            }

            return request;
        }
    }
}
