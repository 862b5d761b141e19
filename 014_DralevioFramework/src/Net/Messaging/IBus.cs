/*
 * A processor that sends requests and awaits typed responses with cancellation, and can also send
 * responses on their own. Its events report processed request-response pairs with a TimeSpan,
 * timed-out requests, sent and received messages, and incoming requests; IsActive exposes the bus
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net.Messaging {
  public interface IBus<TRequest, TResponse> : IProcessor where TRequest : MessageRequest where TResponse : MessageResponse {
    Task<TResponse> SendAsync(TRequest request, CancellationToken cancellationToken);

    Task SendAsync(TResponse response);

    event Func<TRequest, TResponse, TimeSpan, Task> RequestResponseProcessedAsync;

    event Func<TRequest, Task> ResponseTimedOutAsync;

    event Func<Message, Task> MessageSentAsync;

    event Func<Message, Task> MessageReceivedAsync;

    event Func<TRequest, Task> RequestReceivedAsync;

    bool IsActive { get; }
  }
}
