/*
 * Runs one asynchronous request at a time for a given input. Starting a new request cancels the
 * one in flight, and the Started and Completed events are raised around each run. RequestAsync
 * hands back the running task when the same input arrives again and updateOnSameInput is false;
 * otherwise RequestImpl installs a fresh cancellation source. Subclasses supply the work through
 * OnRequest: AsyncRequest forwards it to a delegate, and DebounceAsyncRequest waits first so that
 * rapid calls collapse into the last one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module {
  public abstract class AsyncRequestBase<TResult, TInput> {
    private readonly object       syncObject      = new object();
    private readonly bool         updateOnSameInput;

    private          CancellationTokenSource? cancellationTokenSource;
    private          TInput       lastInput;
    private          Task<TResult> currentTask;

    public delegate void AsyncRequestCompletedDelegate( TInput input, TResult result, Exception exception );
    public delegate void AsyncRequestStartedDelegate(TInput input);


    public event        AsyncRequestCompletedDelegate?                      Completed;
    public event        AsyncRequestStartedDelegate?                Started;

    /// <summary>
    /// Starts true so the first RequestAsync never reuses the still-null currentTask. Only Cancel
    /// sets it back to true, so reuse also depends on currentTask not being completed.
    /// </summary>
    private bool taskFinished = true;


    protected AsyncRequestBase( bool updateOnSameInput = false ) {
      this.updateOnSameInput = updateOnSameInput;
    }




    /// <summary>
    /// Does nothing when no request holds a source. Otherwise it cancels that request and reports
    /// it through Completed with an OperationCanceledException.
    /// </summary>
    public void Cancel() {
      TInput input   = default;

      lock( syncObject ) {
        if (cancellationTokenSource == null) {
          return;
        }
        cancellationTokenSource?.Cancel();
        cancellationTokenSource = null;
        taskFinished            = true;

        input                   = lastInput;
      }

      // Raised outside the lock, so handlers run without holding syncObject.
      Completed?.Invoke( input, default, new OperationCanceledException() );
    }



    protected abstract Task<TResult> OnRequest(TInput data, CancellationToken cancellationToken);



    public Task<TResult> RequestAsync(TInput input) {
      lock ( syncObject ) {
        // Example: calling RequestAsync(5) twice while the first call runs returns the same task.
        // With updateOnSameInput true, the second call cancels the first and starts over.
        if ( !taskFinished && !updateOnSameInput && Equals(lastInput, input) && !currentTask.IsCompleted ) {
          return currentTask;
        }

        currentTask = RequestImpl(input);
        return currentTask;
      }
    }


    private async Task<TResult> RequestImpl(TInput input)
    {
      CancellationTokenSource RequestCancellationTokenSource;
      lock ( syncObject ) {
        taskFinished = false;
        lastInput    = input;
        cancellationTokenSource?.Cancel();
        // The local copy lets finally dispose this request's own source even after a newer request
        // has replaced the field.
        RequestCancellationTokenSource = cancellationTokenSource = new();
      }

      Started?.Invoke(input);

      try
      {
        TResult result = await OnRequest(input, RequestCancellationTokenSource.Token);

        // Covers OnRequest finishing without observing the token, so that a superseded or
        // cancelled result never reaches Completed.
        RequestCancellationTokenSource.Token.ThrowIfCancellationRequested();
        Completed?.Invoke(input, result, null);

        return result;
      }
      catch(OperationCanceledException )
      {
        // A superseded request ends without raising Completed. Cancel reports its own
        // cancellation.
        throw;
      }
      catch ( Exception ex ) {
        Completed?.Invoke( input, default, ex );
        throw;
      }
      finally {
        lock ( syncObject ) {
          RequestCancellationTokenSource.Dispose();
          // Clears the field only if no newer request has installed its own source.
          if ( RequestCancellationTokenSource == cancellationTokenSource ) {
            cancellationTokenSource = null;
          }
        }
      }
    }
  }

  public class AsyncRequest<TResult, TInput> : AsyncRequestBase<TResult, TInput> {
    public delegate Task<TResult> AsyncRequestDelegate( TInput input, CancellationToken cancellationToken  );
    public delegate TResult  SyncRequestDelegate( TInput input, CancellationToken cancellationToken );


    private readonly AsyncRequestDelegate onRequest;

    public AsyncRequest( AsyncRequestDelegate onRequest, bool updateOnSameInput = false )
      : base( updateOnSameInput ) {
      this.onRequest = onRequest;
    }
    

    protected override Task<TResult> OnRequest( TInput data, CancellationToken cancellationToken ) {
      return onRequest( data, cancellationToken );
    }
  }

  /// <summary>
  /// Input-less variant that always passes null. All calls therefore count as the same input and
  /// reuse the running task unless updateOnSameInput is true.
  /// </summary>
  public class DebounceAsyncRequest<TResult> : DebounceAsyncRequest<TResult, object?> {
    public delegate Task<TResult>
      DebounceAsyncRequestDelegate( CancellationToken cancellationToken );

    public delegate TResult
      DebounceSyncRequestDelegate( CancellationToken cancellationToken );

    public DebounceAsyncRequest( DebounceAsyncRequestDelegate onRequest, TimeSpan debounceTime, bool updateOnSameInput = false )
      : base( ( input, cancellationToken ) => onRequest( cancellationToken ), debounceTime, updateOnSameInput ) {
    }

    public Task RequestAsync() {
      return RequestAsync( null );
    }
  }

  public class DebounceAsyncRequest<TResult, TInput> : AsyncRequestBase<TResult, TInput> {
    public delegate Task<TResult>
      AsyncRequestDelegate( TInput input,  CancellationToken cancellationToken );

    public delegate TResult
      SyncRequestDelegate( TInput input, CancellationToken cancellationToken );

    private readonly AsyncRequestDelegate onRequest;
    private readonly TimeSpan debounceTime;

    public DebounceAsyncRequest( AsyncRequestDelegate onRequest, TimeSpan debounceTime, bool updateOnSameInput = false)
      : base( updateOnSameInput) {
      this.debounceTime = debounceTime;
      this.onRequest    = onRequest;
    }

    protected override async Task<TResult> OnRequest(TInput data, CancellationToken cancellationToken) {
      // The delay observes the token, so a newer request cancels this one before onRequest runs.
      // Example: with 300 ms, calls with different inputs at 0 and 100 ms run only the second, at
      // about 400 ms.
      await Task.Delay(debounceTime, cancellationToken).ConfigureAwait(false);

      return await onRequest(data, cancellationToken);
    }
  }
}
