/*
 * Lists the reasons a connection attempt can fail and defines a policy that maps the previous
 * reconnect delay and a reason to the next delay. Unknown is the first member, so an uninitialized
 * reason reads as Unknown rather than None.
 */
using System;

namespace Dralevio.Framework.Net {
  public enum ConnectingFailedReason {
    Unknown,
    NotFound,
    NotAuthorized,
    NotServiced,
    ServiceUnavailable,
    NameResolutionFailure,
    ConnectFailure,
    TrustFailure,
    SecureChannelFailure,
    None,
    OperationTimedOut,
    AccessDenied,
    AuthorizationFailed,
    ServerError,
    ClientAlreadyConnected,
    ClientDisconnected,
    ServerResourceBusy,
    AuthenticationFailed,
    DeleteSessionEvents,
    ConnectionFailedAuthentication,
    ConnectionFailedNetwork,
    ConnectionFailedNotSecuredServer,
    ConnectionFailedSecuredServer,
    ConnectionFailedServer,
    ConnectionFailedServerNotFound,
    ConnectionFailedTimeout,
  }

  public interface IReconnectPolicy {
    TimeSpan GetReconnectDelay(TimeSpan lastReconnectDelay, ConnectingFailedReason reason);
  }
}
