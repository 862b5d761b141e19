using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GarmeVan.Common
{

  /// Lazy load async tasks.
  /// <code>
  ///   var lazyValue = new AsyncLazy&lt;int&gt;(async () => await new ...&lt;int&gt;).
  ///   int value = await lazyValue;
  /// </code>
  public class AsyncLazy<T> : Lazy<Task<T>>
  {
    public AsyncLazy(Func<Task<T>> taskFactory) : base(() => Task.Run(taskFactory)) { }

    /// Returns an awaiter for this AsyncLazy instance.
    /// <returns>An awaiter for this AsyncLazy instance.</returns>
    public TaskAwaiter<T> GetAwaiter()
    {
      return Value.GetAwaiter();
    }
  }
}
