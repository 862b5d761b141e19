/*
 * Lists two authentication failure reasons: not found and disabled.
 */
namespace Dralevio.Framework.Net.Hubs {
  public enum AuthenticationExceptionReason {
    NotFound,
    Disabled,
  }
}
