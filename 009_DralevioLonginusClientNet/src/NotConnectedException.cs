/*
 * Exception for a missing or failed connection that carries a ConnectingFailedReason.
 */
namespace Dralevio.Longinus.Client.Net
{
    using Dralevio.Framework.Net;

    public class NotConnectedException : System.Exception
    {
        public NotConnectedException(string message)
            : base(message)
        {
            // Without an explicit reason, Reason is Unknown.
            this.Reason = ConnectingFailedReason.Unknown;
        }

        public NotConnectedException(ConnectingFailedReason reason, string message)
            : base(message)
        {
            this.Reason = reason;
        }

        public ConnectingFailedReason Reason { get; private set; }
    }
}
