/*
 * A processor that relays raw byte messages between callers and a SenderAndReceiver. Starting
 * subscribes to the receiver's ReceivedAsync event and then starts receiving; stopping does the
 * reverse, in the opposite order. Incoming data is forwarded to the MessageReceivedAsync handlers,
 * and SendAsync passes outgoing bytes straight through after rejecting empty ones.
 */
using System;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Processing;

namespace Dralevio.Framework.Net
{
  public class BinaryBus : ProcessorWithCancellationToken
  {
    #region ctor

    /// <summary>
    /// Creates a logger named after the class and delegates to the logger-based constructor.
    /// </summary>
    public BinaryBus(ILoggerFactory loggerFactory, SenderAndReceiver senderAndReceiver)
      : this(loggerFactory.Create(nameof(BinaryBus)), senderAndReceiver)
    {
    }

    public BinaryBus(ILogger logger, SenderAndReceiver senderAndReceiver) : base(logger)
    {
      Requires.NotNull(senderAndReceiver, nameof(senderAndReceiver));

      this._senderAndReceiver = senderAndReceiver;
    }

    #endregion ctor

    #region public operations

    public event Func<ArraySegment<byte>, Task>? MessageReceivedAsync;

    /// <summary>
    /// Reflects the SenderAndReceiver's own state, not whether this processor has been started.
    /// </summary>
    public bool IsActive => this._senderAndReceiver.IsActive;

    public Task SendAsync(ArraySegment<byte> bytes)
    {
      // Requires.Argument throws when the segment holds zero bytes.
      Requires.Argument( bytes.Count > 0, nameof(bytes),"Message is empty.");

      return this._senderAndReceiver.SendAsync(bytes);
    }

    #endregion public operations

    #region Processor interface operation

    protected override async Task OnStartAsync()
    {
      this.Log.Debug("Starting receiving Send Messages...");

      // The handler is attached before receiving starts, so data arriving right away already has
      // somewhere to go.
      this._senderAndReceiver.ReceivedAsync += this.OnSenderAndReceiverReceived;

      await this._senderAndReceiver.StartReceivingAsync();

      this.Log.Debug("Receiving Send Messages has been started.");
    }

    protected override async Task OnStopAsync()
    {
      this.Log.Debug("Stopping receiving Send Messages...");

      await this._senderAndReceiver.StopReceivingAsync();

      // Detaching only after receiving has stopped keeps data that arrives during shutdown flowing
      // to subscribers.
      this._senderAndReceiver.ReceivedAsync -= this.OnSenderAndReceiverReceived;

      this.Log.Debug("Receiving Send Messages has been stopped.");
    }

    #endregion Processor interface operation

    #region Internals

    private Task OnSenderAndReceiverReceived(ArraySegment<byte> data)
    {
      return this.MessageReceivedAsync.SafeWhenInvokeAll(data);
    }

    private readonly SenderAndReceiver _senderAndReceiver;

    #endregion Internals

    #region static members

    private static readonly TimeSpan TimeoutToAbort = TimeSpan.FromMinutes(1);

    #endregion static members
  }
}
