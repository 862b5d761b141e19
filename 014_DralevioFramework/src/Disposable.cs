/*
 * Extension methods that dispose objects without letting exceptions escape. Each one skips a null
 * receiver, catches any exception thrown during disposal and, when a logger is given, reports it
 * at Warn level with the exception message. Without a logger the failure is dropped silently.
 */
using System;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework
{
  public static class DisposableAsyncExtensions
  {
    /// <summary>
    /// Безопасная асинхронная disposable-операция.
    /// </summary>
    public static async Task SafeDisposeAsync(this IDisposableAsync disposable, ILogger? logger = null)
    {
      try
      {
        if (disposable != null)
        {
          // ConfigureAwait(false) means the continuation does not resume on the caller's
          // synchronization context.
          await disposable.DisposeAsync().ConfigureAwait(false);
        }
      }
      catch (Exception exception)
      {
        if (logger != null)
        {
          logger.Warn(exception, "Unable to dispose asynchronously with an error. Message: {0}", exception.Message);
        }
      }
    }

    /// <summary>
    /// Safe disposable asynchronous operation.
    /// </summary>
    public static async Task SafeDisposeAsync(this IAsyncDisposable disposable, ILogger? logger = null)
    {
      try
      {
        if (disposable != null)
        {
          await disposable.DisposeAsync().ConfigureAwait(false);
        }
      }
      catch (Exception exception)
      {
        if (logger != null)
        {
          logger.Warn(exception, "Unable to dispose asynchronously with an error. Message: {0}", exception.Message);
        }
      }
    }
  }

  public static class DisposableExtensions
  {
    /// <summary>
    /// Safe dispose
    /// </summary>
#pragma warning disable RCS1175 // Unused this parameter.
    public static void SafeDispose(this IDisposable disposable, ILogger? logger = null)
#pragma warning restore RCS1175 // Unused this parameter.
    {
      // Extension methods can be invoked on a null reference, so the null check is what keeps
      // Dispose from being called on nothing.
      if (disposable == null)
      {
        return;
      }

      try
      {
        disposable.Dispose();
      }
      catch (Exception exception)
      {
        if (logger != null)
        {
          logger.Warn(exception, "Unable to dispose with an error. Message: {0}", exception.Message);
        }
      }
    }

#pragma warning disable RCS1175 // Unused this parameter.
    /// <summary>
    /// Accepts any object: one that is not IDisposable becomes null through the cast and is
    /// ignored, so a plain string passed here does nothing.
    /// </summary>
    public static void SafeDispose(this object? obj, ILogger? logger = null)
#pragma warning restore RCS1175 // Unused this parameter.
    {
      SafeDispose(obj as IDisposable, logger);
    }
  }
}
