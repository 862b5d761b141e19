/*
 * Raises ClientConnectingAsync with the hub, the client and a security context, and creates a
 * processor for a client within a security context.
 */
namespace Dralevio.Framework.Net.Hubs {
  using System;
  using System.Threading.Tasks;
  using Dralevio.Framework.Net.Security;

  public interface IChildHub<TClient> where TClient : IHubClient {
    event Func<IChildHub<TClient>, TClient, ISecurityContext, Task> ClientConnectingAsync;

    IHubClientProcessor<TClient> CreateProcessor(IHubClient client, ISecurityContext clientContext);
  }
}
