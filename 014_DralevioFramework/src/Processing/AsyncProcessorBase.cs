namespace Dralevio.Framework.Processing
{
  using Microsoft;
  using Dralevio.Framework.Diagnostic;
  using System;
  using System.Diagnostics;
  using System.Threading;
  using System.Threading.Tasks;

  public abstract class AsyncProcessorBase
      : IAsyncProcessor, IAsyncDisposable
  {
    /// <summary>
    /// Gets logger instance.
    /// </summary>
    protected ILogger Log;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CancellationTokenSource processDisposed;

    /// <summary>Initializes a new instance of <see cref="AsyncProcessorBase" /> class.</summary>
    /// <param name="logger">Specifies logging target.</param>
    protected AsyncProcessorBase(ILogger logger)
    {
      Requires.NotNull(logger, nameof(logger));

      Log = logger;
    }

    // Methods

    /// <summary>Gets a value indicating wheither has started processing.</summary>
    public bool IsRunning
    {
      get
      {
        var cancelationTokenSource = this.processDisposed;
        return cancelationTokenSource != null && !cancelationTokenSource.IsCancellationRequested;
      }
    }

    /// <inheritdoc />
    public Task StartAsync(CancellationToken cancellationToken)
    {
      if (IsRunning)
      {
        return Task.CompletedTask;
      }

      Log.Debug("Starting processor processing.");
      CancellationTokenSource previous = processDisposed;
      processDisposed = new CancellationTokenSource();
      previous.SafeDispose();
      return OnStartAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task StopAsync(CancellationToken cancellationToken)
    {
      if (!IsRunning)
      {
        return Task.CompletedTask;
      }

      Log.Debug("Stoping processor processing.");
      processDisposed.Cancel();
      return OnStopAsync(cancellationToken);
    }

    /// <summary>Gets the StopCancellationToken property value.</summary>
    protected CancellationToken StopCancellationToken
    {
      get
      {
        if (processDisposed == null)
        {
          throw new InvalidOperationException("Processor is not running.");
        }

        return processDisposed.Token;
      }
    }

    /// <summary>
    /// Called when start operation has been invoked.
    /// </summary>
    /// <param name="cancellationToken">Specifies cancellation token.</param>
    protected abstract Task OnStartAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Called when stop operation has been invoked.
    /// </summary>
    /// <param name="cancellationToken">Specifies cancellation token.</param>
    protected abstract Task OnStopAsync(CancellationToken cancellationToken);

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
      // Perform async cleanup.
      await DisposeAsyncCore().ConfigureAwait(false);

      // Dispose-pattern boilerplate.
      GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    protected virtual async ValueTask DisposeAsyncCore()
    {
      if (IsRunning)
      {
        await StopAsync(CancellationToken.None).ConfigureAwait(false);
      }
    }

    /// <summary>This method provides a delay that can be safely cancelled unlike Task.Delay method.</summary>
    /// <remarks>This method does not throw cancelation token cancelation.</remarks>
    /// <param name="delay">Specifies cancel delay timeout.</param>
    /// <param name="cancelationToken">Specifies cancel token.</param>
    protected static async Task SafeDelayAsync(TimeSpan delay, CancellationToken cancelationToken)
    {
      try
      {
        await Task.Delay(delay, cancelationToken).ConfigureAwait(false);
      }
      catch (TaskCanceledException)
      {
      }
    }
  }
}
