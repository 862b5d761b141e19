/*
 * Types for connection lifecycle. ClosedEventArgs records how a connection closed as a clean flag,
 * a numeric code and reason text. ConnectingFailedReasonHelper maps networking exceptions and HTTP
 * status codes to a ConnectingFailedReason plus a readable message. The WebException mapping uses
 * the HTTP response when there is one and delegates to the status-code mapping, otherwise it
 * switches on the exception status. The SocketException mapping switches on the socket error code,
 * and any unmatched case becomes Unknown.
 */
using System;
using Microsoft;

namespace Dralevio.Framework.Net
{
  public class ClosedEventArgs : EventArgs
  {
    public ClosedEventArgs(bool wasClean, int code, string reason)
    {
      this.WasClean = wasClean;
      this.Code = code;
      this.Reason = reason;
    }

    public bool WasClean { get; }

    public int Code { get; }

    public string Reason { get; }
  }

#pragma warning disable RCS1102 // Make class static.
  public static class ConnectingFailedReasonHelper
#pragma warning restore RCS1102 // Make class static.
  {

    public static ConnectingFailedReason GetConnectingFailedReason(this System.Net.WebException exception, out string errorMessage)
    {
      Requires.NotNull(exception, nameof(exception));

      var reason = default(ConnectingFailedReason);

      // With an HTTP response present, the server's status description becomes the message and the
      // status code decides the reason; for example, a 404 response gives NotFound.
      if (exception.Response is System.Net.HttpWebResponse response)
      {
        errorMessage = response.StatusDescription;
        reason = GetConnectingFailedReason(response.StatusCode);
      }
      else
      {
        switch (exception.Status)
        {
          case System.Net.WebExceptionStatus.ConnectFailure:
            reason = ConnectingFailedReason.ConnectFailure;
            errorMessage = "Unable to connect to remove service.";
            break;

          case System.Net.WebExceptionStatus.NameResolutionFailure:
            reason = ConnectingFailedReason.NameResolutionFailure;
            errorMessage = "The server's host name is not a resolvable DNS name.";
            break;

          case System.Net.WebExceptionStatus.TrustFailure:
            reason = ConnectingFailedReason.TrustFailure;
            errorMessage = "The server certificate is not trusted.";
            break;

          // Any other status, such as a timeout, gives Unknown, and the exception's own message is
          // appended to the text.
          default:
            reason = ConnectingFailedReason.Unknown;
            errorMessage = "Unhandled web exception for some reason. With message: " + exception.Message;
            break;
        }
      }

      return reason;
    }

    /// <summary>
    /// HostDown and HostUnreachable both map to ConnectFailure and differ only in their message,
    /// while HostNotFound maps to NameResolutionFailure, as the matching WebException status does.
    /// </summary>
    public static ConnectingFailedReason GetConnectingFailedReason(this System.Net.Sockets.SocketException exception, out string errorMessage)
    {
      Requires.NotNull(exception, nameof(exception));

      ConnectingFailedReason reason;

      switch (exception.SocketErrorCode)
      {
        case System.Net.Sockets.SocketError.HostDown:
          reason = ConnectingFailedReason.ConnectFailure;
          errorMessage = "The destination host is down.";
          break;

        case System.Net.Sockets.SocketError.HostNotFound:
          reason = ConnectingFailedReason.NameResolutionFailure;
          errorMessage = "The server's host name is not a resolvable DNS name.";
          break;

        case System.Net.Sockets.SocketError.HostUnreachable:
          reason = ConnectingFailedReason.ConnectFailure;
          errorMessage = "The destination host is unreachable.";
          break;

        default:
          reason = ConnectingFailedReason.Unknown;
          errorMessage = "Unhandled web exception for some reason. With message: " + exception.Message;
          break;
      }

      return reason;
    }

    /// <summary>
    /// Only four codes are recognised: 403 Forbidden maps to NotServiced, and a code such as 500
    /// falls through to Unknown.
    /// </summary>
    public static ConnectingFailedReason GetConnectingFailedReason(this System.Net.HttpStatusCode code)
    {
      if (code == System.Net.HttpStatusCode.NotFound)
      {
        return ConnectingFailedReason.NotFound;
      }
      else if (code == System.Net.HttpStatusCode.Unauthorized)
      {
        return ConnectingFailedReason.NotAuthorized;
      }
      else if (code == System.Net.HttpStatusCode.Forbidden)
      {
        return ConnectingFailedReason.NotServiced;
      }
      else if (code == System.Net.HttpStatusCode.ServiceUnavailable)
      {
        return ConnectingFailedReason.ServiceUnavailable;
      }

      return ConnectingFailedReason.Unknown;
    }
  }
}
