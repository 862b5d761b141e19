/*
 * A closable connection with a settable logger that starts and stops sending and receiving
 * independently, sends byte segments and raises received binary messages.
 */
using System;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Net.Hubs {
  public interface IHubConnection : ICloseStateController, IDisposableAsync {
    ILogger Log { get; set; }

    event Func<BinaryMessageReceivedEventArgs, Task> BinaryMessageReceivedAsync;

    Task StartSendingAsync();

    Task StartReceivingAsync();

    Task StopReceivingAsync();

    Task StopSendingAsync();

    Task SendAsync(ArraySegment<byte> message);
  }
}
