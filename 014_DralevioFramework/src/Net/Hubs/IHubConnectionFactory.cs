/*
 * Wraps a raw connection of one type into a hub connection that carries a security context.
 */
namespace Dralevio.Framework.Net.Hubs {
  using Dralevio.Framework.Net.Security;

  public interface IHubConnectionFactory<TConnection, THubConnection> {
    THubConnection Create(TConnection connection, ISecurityContext context);
  }
}
