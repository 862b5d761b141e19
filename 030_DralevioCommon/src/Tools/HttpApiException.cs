using System.ComponentModel;

namespace Dralevio.Common.Tools
{
    /// <summary>A failed HTTP Server API call with its result code.</summary>
    public class HttpApiException : Win32Exception
    {
        public HttpApiException(int error, string message) : base(error, message)
        {
        }
    }
}
