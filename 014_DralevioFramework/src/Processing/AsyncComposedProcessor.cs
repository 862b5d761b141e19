/*
 * Runs several async processors as one. Start brings them up in the order given, and stop shuts
 * them down in reverse order, awaiting each before the next. Both loops check the token after
 * every step, so a cancellation ends the sequence between processors by throwing, and the
 * processors handled before that point stay as they are.
 */
namespace Dralevio.Framework.Processing
{
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  using Dralevio.Framework.Diagnostic;

  public class AsyncComposedProcessor
      : AsyncProcessorBase
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IEnumerable<IAsyncProcessor> processors;

    /// <summary>Initializes a new instance of <see cref="AsyncComposedProcessor" /> class.</summary>
    /// <param name="logger">Specifies logging target.</param>
    /// <param name="processors">Specifies processors to be composed.</param>
    public AsyncComposedProcessor(
        ILogger logger,
        params IAsyncProcessor[] processors)
        : base(logger)
    {
      // The params array is kept by reference; passing no processors gives an empty array, so
      // start and stop then do nothing.
      this.processors = processors;
    }

    // Methods

    /// <inheritdoc />
    protected override async Task OnStartAsync(CancellationToken cancellationToken)
    {
      foreach (var processor in processors)
      {
        Log.Info("Starting '{0}' processor.", processor.ToString());
        await processor.StartAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
      }
    }

    /// <inheritdoc />
    protected override async Task OnStopAsync(CancellationToken cancellationToken)
    {
      // Reverse walks the sequence backwards: processors A, B, C stop as C, B, A.
      foreach (var processor in processors.Reverse())
      {
        Log.Info("Stopping '{0}' processor.", processor.ToString());
        await processor.StopAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        Log.Info("The '{0}' processor stopped.", processor.ToString());
      }
    }
  }
}
