/*
 * Extension methods that send a complete HTTP reply through an HttpListenerContext: the two
 * shorter overloads forward to the full RespondAsync, which sets the status, writes an optional
 * UTF-8 body, and then closes the stream and response.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Dralevio.Framework.Net
{
    [Obsolete]
    public static class NetUtils
    {
        /// <summary>
        /// Sends only the status code, because a null message skips the body and content headers.
        /// </summary>
        public static Task RespondAsync(this HttpListenerContext context, HttpStatusCode statusCode)
            => context.RespondAsync(statusCode, null, null);

        public static Task RespondJsonAsync(this HttpListenerContext context, HttpStatusCode statusCode, string statusDesc, string message)
            => context.RespondAsync(statusCode, statusDesc, message, "application/json");
        
        public static async Task RespondAsync(this HttpListenerContext context, HttpStatusCode statusCode, string statusDesc, 
            string message, string messageType = "text/plain")
        {
            using (var response = context.Response)
            using (var output = response.OutputStream)
            {
                response.StatusCode = (int) statusCode;
                if(statusDesc != null) response.StatusDescription = statusDesc;
                if (message != null)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    response.ContentType = messageType;
                    response.ContentEncoding = Encoding.UTF8;
                    // The length is the UTF-8 byte count, not the character count: "é" is one
                    // character but two bytes.
                    response.ContentLength64 = buffer.Length;
                    await output.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    await output.FlushAsync().ConfigureAwait(false);
                }
                // Closing here finishes the reply, so each context can be answered only once.
                output.Close();
                response.Close();
            }
        }
    }
}
