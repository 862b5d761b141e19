/*
 * Exception for failed authentication that carries an HTTP status code alongside the message.
 */
namespace Dralevio.Framework.Net.Hubs
{
    using System;
    using System.Net;

    public class AuthenticationException : Exception
    {
        public AuthenticationException(HttpStatusCode statusCode, string message) : base(message)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
