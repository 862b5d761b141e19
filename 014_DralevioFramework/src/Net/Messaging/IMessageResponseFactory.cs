/*
 * Creates a response for a request from a status plus optional content and exception; the statuses
 * start at 1, so zero has no name.
 */
using System;
using Dralevio.Framework.Net.Messaging;

namespace Dralevio.Framework.Net.Messaging {
  public interface IMessageResponseFactory<TRequest, TResponse> where TRequest : MessageRequest where TResponse : MessageResponse
  {
    TResponse Create(TRequest request, MessageResponseStatus status, string content = null, Exception ex = null);
  }

  public enum MessageResponseStatus {
    Ok = 1,
    NotFound = 2,
    Error = 3,
    Busy = 4,
    DisconnectRequired = 5,
    ProcessingError = 6,
    ReconnectRequired = 7,
  }
}
