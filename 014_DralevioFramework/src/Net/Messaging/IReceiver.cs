/*
 * Raises ReceivedAsync with items of type T; receiving is started and stopped asynchronously.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Net.Messaging {
  public interface IReceiver<T> {
    event Func<T, Task> ReceivedAsync;
    Task StartReceivingAsync();
    Task StopReceivingAsync();
  }
}
