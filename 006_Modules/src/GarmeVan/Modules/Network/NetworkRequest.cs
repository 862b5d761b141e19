using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Modules.Contracts.Network;

namespace GarmeVan.Modules.Network
{
    /// <summary>An HTTP request made for a caller of <see cref="NetworkRequests"/>; an error status still gives its response.</summary>
    public class NetworkRequest : RPCLifeTimeAwareInstance, INetworkRequest
    {
        private readonly HttpWebRequest request;
        private byte[] content;

        public NetworkRequest(string url)
        {
            request = (HttpWebRequest)WebRequest.Create(url);
        }

        public string Method { get => request.Method; set => request.Method = value; }
        public string ConnectionGroupName { get => request.ConnectionGroupName; set => request.ConnectionGroupName = value; }
        public NetworkRequestCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get => request.UseDefaultCredentials; set => request.UseDefaultCredentials = value; }
        public bool PreAuthenticate { get => request.PreAuthenticate; set => request.PreAuthenticate = value; }
        public int Timeout { get => request.Timeout; set => request.Timeout = value; }
        public bool KeepAlive { get => request.KeepAlive; set => request.KeepAlive = value; }
        public bool AllowAutoRedirect { get => request.AllowAutoRedirect; set => request.AllowAutoRedirect = value; }
        public bool AllowWriteStreamBuffering { get => request.AllowWriteStreamBuffering; set => request.AllowWriteStreamBuffering = value; }
        public bool AllowReadStreamBuffering { get => request.AllowReadStreamBuffering; set => request.AllowReadStreamBuffering = value; }
        public bool Pipelined { get => request.Pipelined; set => request.Pipelined = value; }
        public bool UnsafeAuthenticatedConnectionSharing { get => request.UnsafeAuthenticatedConnectionSharing; set => request.UnsafeAuthenticatedConnectionSharing = value; }
        public bool SendChunked { get => request.SendChunked; set => request.SendChunked = value; }
        public DecompressionMethods AutomaticDecompression { get => request.AutomaticDecompression; set => request.AutomaticDecompression = value; }

        public void SetBufferContent(string contentType, byte[] content)
        {
            request.ContentType = contentType;
            this.content = content;
        }

        public void SetTextContent(string contentType, string content, string contentEncoding)
        {
            var encoding = string.IsNullOrEmpty(contentEncoding) ? Encoding.UTF8 : Encoding.GetEncoding(contentEncoding);
            SetBufferContent(contentType, encoding.GetBytes(content));
        }

        public async Task<NetworkResponse> GetBufferResponseAsync()
        {
            using var response = await GetResponseAsync();
            using var stream = response.GetResponseStream();
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            return new NetworkResponse(response, buffer.ToArray());
        }

        public async Task<NetworkResponse> GetTextResponseAsync()
        {
            using var response = await GetResponseAsync();
            var charset = (response as HttpWebResponse)?.CharacterSet;
            var encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            using var reader = new StreamReader(response.GetResponseStream(), encoding);
            return new NetworkResponse(response, await reader.ReadToEndAsync());
        }

        private async Task<WebResponse> GetResponseAsync()
        {
            if (Credentials != null)
                request.Credentials = new NetworkCredential(Credentials.UserName, Credentials.Password, Credentials.Domain);

            if (content != null)
            {
                request.ContentLength = content.Length;
                using var requestStream = await request.GetRequestStreamAsync();
                await requestStream.WriteAsync(content, 0, content.Length);
            }

            try
            {
                return await request.GetResponseAsync();
            }
            catch (WebException e) when (e.Response != null)
            {
                return e.Response;
            }
        }
    }
}
