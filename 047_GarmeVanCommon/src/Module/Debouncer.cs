using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common.Module {
  /// <summary>
  /// Calls a supplied action delegate on defined intervals.
  /// If it is called repeatedly during the defined interval, this instance extend the current interval.
  /// </summary>
  /// <remarks>
  /// There is some amount of thread synchronization overhead in managing this class,
  /// so if you need to call Invoke() hundreds of times per second, consider some other
  /// strategy to increase performance. Don't use this class naively for high-volume method calls!
  /// </remarks>
  public class Debouncer : IDisposable {
    private readonly Action action;
    private readonly TimeSpan debounceTime;

    private readonly object syncObject = new ();
    private CancellationTokenSource? cancelDebounceAction;
    private readonly List<Task> tasks = new();


    /// <param name="action">The action to call (debounced).</param>
    /// <param name="debounceTime">Default interval to delay the last request.</param>
    public Debouncer( Action action, TimeSpan debounceTime ) {
      this.action       = action;
      this.debounceTime = debounceTime;
    }


    /// <summary>
    /// Cancel the current task if it has not already been started and wait for all
    /// already started tasks to complete execution.
    /// </summary>
    public void Dispose() {
      Task[] taskArray = null;

      lock (syncObject) {
        tryCancel();
        taskArray = tasks.ToArray();
      }

      try {
        Task.WaitAll(taskArray);
      }
      catch { }
    }


    /// <summary>
    /// Invoke the delegate after <see cref="Debouncer.debounceTime"/> milliseconds have
    /// elapsed since the last time it was invoked.
    /// </summary>
    public void Invoke() {
      Invoke( debounceTime );
    }


    /// <summary>
    /// Invoke the delegate after as long as <paramref name="debounceTime"/> milliseconds have
    /// elapsed since the last time it was invoked.
    /// </summary>
    public void Invoke( TimeSpan debounceTime ) {
      var intervalMs = (int) Math.Max( 1.0, debounceTime.TotalMilliseconds );

      lock ( syncObject ) {
        tryCancel();

        // Create a new cancellation source which can cancel the current action.
        CancellationTokenSource tokenSrc = cancelDebounceAction = new();
        Task task =
          Task.Delay( intervalMs, tokenSrc.Token )
              .ContinueWith( t => {
                // Only execute if we have not been cancelled in the meantime.
                if ( !t.IsCanceled ) {
                  action.Invoke();
                }
              }, tokenSrc.Token )
              .ContinueWith( prev => {
                // Thread synchronization: It is possible that the cancellation is requested by a different thread.
                // So use a lock to make sure exactly one of the threads disposes the cancellation token source.
                lock ( syncObject ) {
                  if ( tokenSrc == cancelDebounceAction )
                    cancelDebounceAction = null;
                }

                tokenSrc.Dispose();

                if ( prev.IsFaulted )
                  throw prev.Exception!;
              } );

        tasks.Add( task );

        task.ContinueWith( _ => {
          lock (syncObject) tasks.Remove(task);});
      } // lock
    } // Invoke()


    private void tryCancel() {
      try {
        cancelDebounceAction?.Cancel();
      }
      catch { }
      cancelDebounceAction = null;
    }
  } // class Debouncer
}
