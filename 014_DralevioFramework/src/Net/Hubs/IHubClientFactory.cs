/*
 * Builds an IHubClient from a hub connection and its security context.
 */
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs {
  public interface IHubClientFactory {
    IHubClient Create(IHubConnection connection, ISecurityContext context);
  }
}
