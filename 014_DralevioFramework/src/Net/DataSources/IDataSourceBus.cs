/*
 * Sends a MessageRequest-derived request with a cancellation token and awaits the matching
 * response type; IsActive exposes the bus state.
 */
using System.Threading.Tasks;
using Dralevio.Framework.Net.Messaging;

namespace Dralevio.Framework.Net.DataSources {
  // Defines channel for packet data, DataSource-to-Router
  public interface IDataSourceBus<TRequest, TResponse> where TRequest : MessageRequest where TResponse : MessageResponse {
    Task<TResponse> SendAsync(TRequest request, System.Threading.CancellationToken cancellationToken);

    bool IsActive { get; }
  }
}
