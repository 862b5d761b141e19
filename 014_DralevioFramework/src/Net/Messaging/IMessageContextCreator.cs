/*
 * Builds a MessageContext from a security context and a request, then post-processes the response
 * using both.
 */
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Messaging {
  public interface IMessageContextCreator<TRequest, TResponse> {
    MessageContext Create(ISecurityContext executionContext, TRequest message);

    void PostProcessResponse(ISecurityContext executionContext, MessageContext messageContext, TResponse message);
  }
}
