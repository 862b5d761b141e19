/*
 * Both policies asynchronously produce an ISecurityContext and accept a cancellation token: the
 * generic policy works from any context type, and the WebSocket policy from an HTTP security
 * context plus an HttpListenerWebSocketContext.
 */
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs {
  public interface ISecurityPolicy<T> {
    Task<ISecurityContext> AuthenticateAsync(T context, CancellationToken cancelationToken);
  }

  public interface IWebSocketSecurityPolicy {
    Task<ISecurityContext> AuthenticateAsync(
      ISecurityContext httpSecurityContext,
      HttpListenerWebSocketContext context,
      CancellationToken cancelationToken);
  }
}
