/*
 * Creates a processor for a specific client type and its security context.
 */
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs {
  public interface IHubClientProcessorFactory<TClient> where TClient : IHubClient {
    IHubClientProcessor<TClient> Create(TClient client, ISecurityContext securityContext);
  }
}
