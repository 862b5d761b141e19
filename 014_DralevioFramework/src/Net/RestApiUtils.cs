/*
 * Wraps HttpWebRequest in helpers that send a request, optionally with a serialized body, and
 * return either the raw response or a deserialized result. Each public entry point funnels into
 * CallCore or CallAsyncCore, which build the request with CreateHttpWebRequest, add a JSON body
 * through SerializeData or SerializeDataAsync when data differs from its default, then fetch the
 * response with GetResponse or GetResponseAsync. Responses other than 200 OK are disposed and
 * turned into exceptions, so a returned HttpWebResponse always has status OK and is owned by the
 * caller. Typed overloads read the body with the supplied serializer only when the content type is
 * JSON or octet-stream.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net
{
    /// <summary>
    /// Static helpers with no per-call state; the only shared member is the logger.
    /// </summary>
    [Obsolete]
    public static class RestApiUtils
    {
        /// <summary>
        /// Shared by the sync and async paths for failure and status logging.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.Default.Create(typeof(RestApiUtils));

        /// <summary>
        /// Passes string as T and null data, so CreateRequest skips the body and ContentLength
        /// stays 0; the caller must dispose the returned response.
        /// </summary>
        public static HttpWebResponse Call(
            string url, 
            string method, 
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            Dictionary<string, string> headers = null,
            ICredentials credentials = null)
        {
            return Call<string>(url, method, null, null, remoteCertificateValidationCallback, headers, credentials);
        }

        public static HttpWebResponse Call<T>(
            string url, 
            string method, 
            T data, 
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            Dictionary<string, string> headers = null,
            ICredentials credentials = null)
        {
            // Validates url before any request object is built.
            Microsoft.Requires.NotNullOrEmpty(url, nameof(url));
            // Returns the response undisposed, so disposal passes to the caller.
            return CallCore(url, method, data, serializer, remoteCertificateValidationCallback, headers, credentials);
        }

        public static TResult Get<TResult>(
            string url, 
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            Dictionary<string, string> headers = null,
            ICredentials credentials = null)
        {
            // Null string data means a GET with no body; headers are forwarded here, unlike the
            // async GET overload.
            return Call<string, TResult>(url, WebRequestMethods.Http.Get, null, serializer, remoteCertificateValidationCallback, headers, credentials);
        }

        public static TResult Call<T, TResult>(
            string url, 
            string method,
            T data, 
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            Dictionary<string, string> headers = null,
            ICredentials credentials = null)
        {
            Microsoft.Requires.NotNullOrEmpty(url, nameof(url));

            // The using disposes the response after deserialization, so the stream is fully read
            // before the connection is released.
            using (var response = CallCore(url, method, data, serializer, remoteCertificateValidationCallback, headers, credentials))
            {
                // Prefix match lets a content type with parameters still match, provided it begins
                // with the constant; a null ContentType would fail here rather than reach the
                // serializer.
                if (response.ContentType.StartsWith(MimeConstants.Json, StringComparison.OrdinalIgnoreCase) || 
                    response.ContentType.StartsWith(MimeConstants.OctetStream, StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        return serializer.Deserialize<TResult>(stream);
                    }
                }

                // Reached for any other content type; the using block still disposes the response.
                throw new Exception("Invalid content type.");
            }
        }

        public static Task<HttpWebResponse> CallAsync<T>(
            string url,
            string method,
            T data, 
            ITextSerializer serializer,
            Dictionary<string, string> headers = null,
            ICredentials credentials = null)
        {
            Microsoft.Requires.NotNullOrEmpty(url, nameof(url));
            // Always sends null as the certificate callback, so this overload uses default
            // certificate validation.
            return CallAsyncCore(url, method, data, serializer, null, headers, credentials);
        }

        public static Task<TResult> CallAsync<TResult>(
            string url,
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            ICredentials credentials = null)
        {
            // Uses GET with null data; this overload takes no headers, and the callee passes null
            // headers on.
            return CallAsync<string, TResult>(url, WebRequestMethods.Http.Get, null, serializer, remoteCertificateValidationCallback, credentials);
        }

        public static async Task<TResult> CallAsync<T, TResult>(
            string url, 
            string method,
            T data, 
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback,
            ICredentials credentials)
        {
            Microsoft.Requires.NotNullOrEmpty(url, nameof(url));
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context; the inner core awaits do not set it.
            using (var response = await CallAsyncCore(url, method, data, serializer, remoteCertificateValidationCallback, null, credentials).ConfigureAwait(false))
            {
                // Same content-type gate as the synchronous Call<T, TResult>.
                if (response.ContentType.StartsWith(MimeConstants.Json, StringComparison.OrdinalIgnoreCase) ||
                    response.ContentType.StartsWith(MimeConstants.OctetStream, StringComparison.OrdinalIgnoreCase))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        return serializer.Deserialize<TResult>(stream);
                    }
                }

                throw new Exception("Invalid content type.");
            }
        }

        private static HttpWebResponse CallCore<T>(
            string url, 
            string method,
            T data, 
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback,
            Dictionary<string, string> headers,
            ICredentials credentials)
        {
            // Building and sending are split so CreateRequest's logging covers construction and
            // serialization while GetResponse covers the send.
            var httpWebRequest = CreateRequest(url, method, data, serializer, remoteCertificateValidationCallback, headers, credentials);
            return GetResponse(url, httpWebRequest);
        }

        private static async Task<HttpWebResponse> CallAsyncCore<T>(
            string url,
            string method,
            T data,
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback,
            Dictionary<string, string> headers,
            ICredentials credentials)
        {
            // Argument order differs from CreateRequest; credentials come before headers here.
            var httpWebRequest = await CreateRequestAsync(url, method, credentials, headers, serializer, data, remoteCertificateValidationCallback);
            return await GetResponseAsync(url, httpWebRequest);
        }

        private static async Task<HttpWebResponse> GetResponseAsync(string uri, HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                // Adapts the Begin/End pair of HttpWebRequest into a Task; a WebException for
                // error statuses surfaces here and is logged and rethrown unchanged.
                response = (HttpWebResponse)await Task.Factory.FromAsync<WebResponse>(request.BeginGetResponse, request.EndGetResponse, null).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Info("Error calling [{0}].", uri, ex.ToString());
                throw;
            }

            // Only 200 passes; a 201 or 204 response is still treated as a failure.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Logger.Info("Status code [{0}] when calling [{1}].", response.StatusCode, uri);
                var exception = new Exception(string.Format("Error when calling [{0}] with status code [{1}]", uri, response.StatusCode.ToString()));
                // The response is disposed before throwing because the caller never receives it
                // and could not release the connection otherwise.
                response.Dispose();
                throw exception;
            }

            return response;
        }

        /// <summary>
        /// Synchronous twin of GetResponseAsync with the same OK-only rule.
        /// </summary>
        private static HttpWebResponse GetResponse(string uri, HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                // Statuses that HttpWebRequest reports as errors throw here, before the status
                // check below.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Error calling [{0}].", uri, ex.ToString());
                throw;
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Logger.Info("Status code [{0}] when calling [{1}].", response.StatusCode, uri);
                var exception = new Exception(string.Format("Error when calling [{0}] with status code [{1}]", uri, response.StatusCode.ToString()));
                // Dispose first so the underlying connection is freed even though the exception
                // escapes.
                response.Dispose();
                throw exception;
            }

            return response;
        }

        /// <summary>
        /// Wraps construction and body writing so failures from either step are logged with the uri
        /// before being rethrown.
        /// </summary>
        private static HttpWebRequest CreateRequest<T>(
            string uri,
            string method,
            T data,
            ITextSerializer serializer,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback,
            Dictionary<string, string> headers,
            ICredentials credentials)
        {
            try
            {
                var httpWebRequest = CreateHttpWebRequest(uri, method, credentials, headers, remoteCertificateValidationCallback);
                // Compares against default(T), so null references skip the body, and so do
                // value-type defaults: with T as int, data 0 sends no body and ContentLength stays
                // 0.
                if (!Equals(data, default(T)))
                {
                    SerializeData(httpWebRequest, serializer, data);
                }

                return httpWebRequest;
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Error calling [{0}].", uri, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Async counterpart of CreateRequest with the same default-value rule for data.
        /// </summary>
        private static async Task<HttpWebRequest> CreateRequestAsync<T>(
            string uri,
            string method,
            ICredentials credentials,
            Dictionary<string, string> headers,
            ITextSerializer serializer,
            T data,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            try
            {
                var httpWebRequest = CreateHttpWebRequest(uri, method, credentials, headers, remoteCertificateValidationCallback);
                if (!Equals(data, default(T)))
                {
                    await SerializeDataAsync(httpWebRequest, serializer, data);
                }

                return httpWebRequest;
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Error calling [{0}].", uri, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Serializer is required only when a body is written; a null serializer with null data
        /// never reaches this check.
        /// </summary>
        private static void SerializeData<T>(HttpWebRequest request, ITextSerializer serializer, T data)
        {
            Microsoft.Requires.NotNull(serializer, nameof(serializer));

            var json = serializer.Serialize(data);
            // ContentLength must count UTF-8 bytes, not characters: a one-character string "é"
            // gives 2 bytes.
            var bytes = System.Text.Encoding.UTF8.GetBytes(json);

            request.ContentType = MimeConstants.Json;
            // These headers are set before GetRequestStream because HttpWebRequest rejects header
            // changes once the request stream is obtained; this also replaces the 0 set in
            // CreateHttpWebRequest.
            request.ContentLength = bytes.Length;

            // Disposing the stream completes the body write before the response is requested.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Same steps as SerializeData, with the stream obtained and written asynchronously.
        /// </summary>
        private static async Task SerializeDataAsync<T>(HttpWebRequest request, ITextSerializer serializer, T data)
        {
            Microsoft.Requires.NotNull(serializer, nameof(serializer));

            var json = serializer.Serialize(data);
            var bytes = System.Text.Encoding.UTF8.GetBytes(json);

            request.ContentType = MimeConstants.Json;
            request.ContentLength = bytes.Length;

            using (var stream = await request.GetRequestStreamAsync())
            {
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Builds the request with method, credentials, keep-alive, zero length and any extra
        /// headers, but no body.
        /// </summary>
        private static HttpWebRequest CreateHttpWebRequest(
            string uri,
            string method,
            ICredentials credentials,
            Dictionary<string, string> headers,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            var httpWebRequest = WebRequest.CreateHttp(uri);
            // Only logs at debug level when the service point address text differs from the
            // requested uri; the request itself is unchanged.
            if (!string.Equals(httpWebRequest.ServicePoint.Address.ToString(), uri, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Debug("Warning: ServicePoint uri [{0}] not equal to request uri.", uri);
            }

            if (remoteCertificateValidationCallback != null)
            {
                // Attached to this request only, leaving global certificate validation untouched.
                httpWebRequest.ServerCertificateValidationCallback += remoteCertificateValidationCallback;
            }

            httpWebRequest.Credentials = credentials;

            httpWebRequest.Method = method;
            httpWebRequest.KeepAlive = true;
            // Default for bodiless requests; SerializeData overwrites it when a body is written.
            httpWebRequest.ContentLength = 0;

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Headers.Add throws for restricted headers such as Content-Type, which must
                    // go through the request's properties instead, and it also throws for a null
                    // key.
                    httpWebRequest.Headers.Add(header.Key, header.Value);
                }
            }

            return httpWebRequest;
        }
    }
}
