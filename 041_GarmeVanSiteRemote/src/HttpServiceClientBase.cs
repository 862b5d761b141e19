/*
 * Provides a base for clients of an HTTP service on localhost, whose port comes from an
 * IRemoteClientPortResolver. Derived classes share one HttpClient and a JSON options object set to
 * camel-case names with protobuf support. Requests go through Execute, which runs the asynchronous
 * call on the thread pool and blocks the caller until it ends or 30 seconds pass. It also turns a
 * non-success status code into a WebException. Dispose releases the HttpClient.
 */
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace GarmeVan.SiteRemote
{
    public partial class HttpServiceClientBase : IDisposable
    {
        private readonly IRemoteClientPortResolver resolver;
        private readonly HttpClient httpClient = new();
        /// <summary>
        /// Configured once in the constructor; derived classes pass it to their JSON calls so
        /// property names go out in camel case.
        /// </summary>
        protected readonly JsonSerializerOptions JsonSerializerOptions = new();

        protected HttpServiceClientBase(IRemoteClientPortResolver resolver)
        {
            this.resolver = resolver;

            JsonSerializerOptions.AddProtobufSupport();
            JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        /// <summary>
        /// Built on each access, so the port is read from the resolver every time rather than fixed
        /// at construction.
        /// </summary>
        protected Uri BaseHostUrl => new Uri($"http://localhost:{resolver.Port}");

        protected HttpClient HttpClient => httpClient;

        /// <summary>
        /// Blocks the calling thread until the request completes or the 30-second limit passes; any
        /// exception, including a WebException for a failed status, reaches the caller.
        /// </summary>
        protected static void Execute(Func<Task<HttpResponseMessage>> func)
        {
            RunWithTimeout(() => ExecuteFunctionAsync(func));
        }

        protected static async Task<T> ExecuteFunctionAsync<T>(Func<Task<T>> func)
        {
            try
            {
                var result = await func();
                // A null result is treated as a failure, so this path never hands null back to its
                // caller.
                if (result == null)
                {
                    throw new Exception(string.Empty);
                }

                return result;
            }
            catch (Exception exception)
            {
                // The exception is rethrown with its original stack; the return value of
                // HandleException is ignored.
                HandleException(exception);
                throw;
            }
        }

        protected static async Task ExecuteFunctionAsync(Func<Task<HttpResponseMessage>> func)
        {
            HttpResponseMessage result;
            try
            {
                result = await func();
            }
            catch (Exception exception)
            {
                HandleException(exception);
                throw;
            }

            // The status check sits outside the try, so a WebException for a failed status skips
            // HandleException; a null response is accepted without error.
            if (result != null)
            {
                EnsureSuccessStatusCode(result);
            }
        }

        private static bool HandleException(Exception exception)
        {
            return false;
        }

        private static void EnsureSuccessStatusCode(HttpResponseMessage result)
        {
            if (false == result.IsSuccessStatusCode)
            {
                // The message holds only the status name, e.g. NotFound for a 404 response.
                throw new WebException($"{result.StatusCode}");
            }
        }

        private static T RunWithTimeout<T>(Func<Task<T>> func)
            where T : class
        {
            // Task.Run keeps the awaited work off the caller's synchronization context, so
            // blocking on GetResult does not wait on that context; GetResult rethrows the original
            // exception rather than an AggregateException.
            return Task.Run(func)
                .TimeoutAfter(TimeSpan.FromSeconds(30))
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        private static void RunWithTimeout(Func<Task> func)
        {
            Task.Run(func)
                .TimeoutAfter(TimeSpan.FromSeconds(30))
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }
    }
}
