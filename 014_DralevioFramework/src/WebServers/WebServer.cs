/*
 * Serves HTTP on the given prefixes and passes each request to a Router that controllers fill,
 * answering 404 when no route handles it. Start runs a background accept loop that caps concurrent
 * handlers with a SemaphoreSlim and answers 503 when no slot frees within the timeout. StopAsync
 * cancels the loop's token, stops the listener and awaits the loop, which first awaits the
 * handlers still in flight. A lock on the listener guards the shared workerTask and token source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;

namespace Dralevio.Framework.WebServers {
  public class WebServer : IDisposable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly HttpListener listener;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Router router;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Task workerTask;

    /// <summary>
    /// Replaced on every Start and disposed by StopAsync.
    /// </summary>
    protected CancellationTokenSource cancellationTokenSource;

    public WebServer(params string[] prefixes) {
      this.listener = new HttpListener();
      this.router = new Router(prefixes);

      foreach (var prefix in prefixes) {
        this.listener.Prefixes.Add(prefix);
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly ILogger log = LoggerFactory.Default.Create(nameof(WebServer));

    public void AddController(IController controller) {
      controller.RegisterRoutes(this.router);
    }

    public bool IsRunning {
      get {
        lock (this.listener) {
          return this.workerTask != null && !this.workerTask.IsCompleted;
        }
      }
    }

    public void Start(int maxConcurrent = 256, int concurrencyTimeoutInMs = -1) {
      lock (this.listener) {
        if (this.workerTask != null && !this.workerTask.IsCompleted)
          return;

        // A listener that was left listening, as after the loop rethrew a listener error, is
        // reused instead of started again.
        if (!this.listener.IsListening) {
          this.listener.Start();
          log.Info("Server is started on {Prefixes}", string.Join(" ", this.listener.Prefixes.ToArray()));
        }

        this.cancellationTokenSource = new CancellationTokenSource();

        this.workerTask = Task.Run(() => this.WorkerFunctionAsync(maxConcurrent, concurrencyTimeoutInMs, this.cancellationTokenSource.Token));
      }
    }

    public async Task StopAsync() {
      Task runningTask;

      lock (this.listener) {
        if (this.workerTask == null || this.workerTask.IsCompleted)
          return;

        if (this.listener.IsListening) {
          this.cancellationTokenSource.Cancel();
          this.listener.Stop();
          log.Info("Server is stoped on {Prefixes}", string.Join(" ", this.listener.Prefixes.ToArray()));
        }

        runningTask = this.workerTask;
      }

      // Awaited outside the lock, because C# does not allow await inside a lock block; IsRunning
      // stays callable in the meantime.
      await runningTask;

      lock (this.listener) {
        this.workerTask = null;
        this.cancellationTokenSource?.Dispose();
      }
    }

    internal async Task WorkerFunctionAsync(int maxConcurrent, int concurrencyTimeoutInMs, CancellationToken cancellationToken) {
      var handlingTasks = new List<Task>();

      var currentPending = 0;

      using (var concurrent = new SemaphoreSlim(maxConcurrent, maxConcurrent)) {
        while (this.listener.IsListening) {
          try {
            var context = await this.listener.GetContextAsync().ConfigureAwait(false);

            log.Trace("Received {ConcurrentCounter} cunnrent request", ++currentPending);

            // A timeout of -1 waits indefinitely. With maxConcurrent 2 and a timeout of 0, a third
            // request that arrives while two are being handled is answered with 503 at once.
            if (await concurrent.WaitAsync(concurrencyTimeoutInMs, cancellationToken).ConfigureAwait(false)) {
              handlingTasks.RemoveAll(e => e.IsCompleted);

              handlingTasks.Add(this.ProcessContextAsync(context, concurrent, cancellationToken));
              log.Trace("Taking {ConcurrentCounter} cunnrent request to process", currentPending);
            } else {
              log.Warn("Dropping {ConcurrentCounter} cunnrent request due to limitations", currentPending); 
              // Not awaited, so the loop can go on to accept the next request.
              _ = NetUtils.RespondAsync(context, HttpStatusCode.ServiceUnavailable);
            }
          } catch (HttpListenerException lex) {
            log.Trace(lex, "Listener exception: {Message}", lex.Message);
            // An error while still listening ends the loop and faults workerTask; after Stop, such
            // errors are expected.
            if (this.listener.IsListening)
              throw;
          } catch (OperationCanceledException) {
            log.Trace("Processing function is canceled");
          } catch (ObjectDisposedException) when (!this.listener.IsListening) {
            log.Trace("Listener is stopped"); // the managed HttpListener (Linux) ends a pending GetContext this way on Stop
          }
        }
      }

      log.Info("Closing");

      var allHandlingTasks = Task.WhenAll(handlingTasks.ToArray());

      try {
        await allHandlingTasks.ConfigureAwait(false);
      } catch (Exception) {
        foreach (var iex in allHandlingTasks.Exception.InnerExceptions) {
          log.Warn(iex, "Exception: {Message}", iex.Message);
        }
      }

      log.Info(nameof(WorkerFunctionAsync) + " is done");
    }

    /// <summary>
    /// Runs the handler on the thread pool. Whatever the outcome, it logs any fault and releases
    /// the slot taken in the loop, so the semaphore count recovers.
    /// </summary>
    private Task ProcessContextAsync(HttpListenerContext context, SemaphoreSlim concurrent, CancellationToken cancellationToken) {
      return Task.Run(() => {
        return this.ProcessContextAsync(context).ContinueWith(task => {
          if (task.IsFaulted)
            log.Warn(task.Exception.InnerException, "Exception: {Message}", task.Exception.InnerException.Message);
          concurrent.Release();
          return 0;
        }, TaskScheduler.Default);
      }, cancellationToken);
    }

    private async Task ProcessContextAsync(HttpListenerContext context) {
      if (!await this.router.HandleAsync(context).ConfigureAwait(false)) {
        await NetUtils.RespondAsync(context, HttpStatusCode.NotFound).ConfigureAwait(false);
      }
    }

    public void Close() {
      this.listener.Close();
    }

    public void Dispose() {
      // Abort shuts the listener down at once and discards its queued requests.
      this.listener.Abort();

      GC.SuppressFinalize(this);
    }
  }
}
