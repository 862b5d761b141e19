using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
  /// Gets a value and waits for it synchronously. If available returns the last value without update.
  /// <code>
  ///   var valueGetter = new AsyncValueGetter&lt;int&gt;(async () => await new ...&lt;int&gt;, true/false).
  ///   int value = valueGetter.Value;      // waits synchronous
  ///
  /// or:
  ///
  ///   Task&lt;int&gt; valueTask = valueGetter.UpdateAsync();
  ///   int value = await valueTask;
  /// </code>
  public class AsyncValueGetter<T>
  {
    private readonly object locker = new object();
    private readonly Func<Task<T>> valueGenerator;
    private readonly bool waitForPendingUpdates;
    private Task<T> lastTask;
    private bool isValueValid;
    private T lastValue;

    /// Initializes a new instance of the AsyncValueGetter class.
    /// <param name="generator">function for generating value (task).</param>
    /// <param name="waitForPendingUpdates">flag for waiting for pending value generator tasks or 
    /// returning last value immediatly, if exist.</param>
    public AsyncValueGetter(Func<Task<T>> generator, bool waitForPendingUpdates)
    {
      this.valueGenerator = generator;
      this.waitForPendingUpdates = waitForPendingUpdates;
    }

    public T Value
    {
      get
      {
        return this.RetrieveTask().GetAwaiter().GetResult();
      }
    }

    /// <returns>The task with new value.</returns>
    public Task<T> UpdateAsync()
    {
      lock(this.locker)
        if(this.lastTask == null || this.lastTask.IsCompleted)
          this.lastTask = this.Generate();

      return this.lastTask;
    }

    private Task<T> RetrieveTask()
    {
      lock(this.locker)
      {
        if(this.lastTask == null)
        {
          this.lastTask = this.Generate();
          return this.lastTask;
        }

        if(this.isValueValid && !this.waitForPendingUpdates)
          return Task.FromResult<T>(this.lastValue);

        return this.lastTask;
      }
    }

    private async Task<T> Generate()
    {
      var newValue = await this.valueGenerator().ConfigureAwait(false);

      lock(this.locker)
      {
        this.isValueValid = true;
        this.lastValue = newValue;
      }

      return this.lastValue;
    }
  }
}
