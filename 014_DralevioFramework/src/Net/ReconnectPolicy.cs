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
  }

  public interface IReconnectPolicy {
    TimeSpan GetReconnectDelay(TimeSpan lastReconnectDelay, ConnectingFailedReason reason);
  }
}
