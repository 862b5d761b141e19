/*
 * Provides a logger that discards everything, plus a factory that hands out one shared instance of
 * it. Every Is*Enabled property returns false, so callers that check them skip building messages,
 * and every write method has an empty body.
 */
using System;
using Microsoft;

namespace Dralevio.Framework.Diagnostic
{
#pragma warning disable RCS1102 // Make class static.
  public class NullLogger : ILogger
#pragma warning restore RCS1102 // Make class static.
  {
    /// <summary>
    /// Shared instance; NullLoggerFactory returns this same object for every name.
    /// </summary>
    public static readonly ILogger Logger = new NullLogger();

    #region ILogger interface implementation

    public bool IsDebugEnabled => false;

    public bool IsErrorEnabled => false;

    public bool IsFatalEnabled => false;

    public bool IsInfoEnabled => false;

    public bool IsTraceEnabled => false;

    public bool IsWarnEnabled => false;

    public void Debug(string format, params object[] args)
    {
    }

    public void Debug(Exception ex, string format, params object[] args)
    {
    }

    public void Error(string format, params object[] args)
    {
    }

    public void Error(Exception ex, string format, params object[] args)
    {
    }

    public void Fatal(string format, params object[] args)
    {
    }

    public void Fatal(Exception ex, string format, params object[] args)
    {
    }

    public void Info(string format, params object[] args)
    {
    }

    public void Info(Exception ex, string format, params object[] args)
    {
    }

    public void Trace(string format, params object[] args)
    {
    }

    public void Trace(Exception ex, string format, params object[] args)
    {
    }

    public void Warn(string format, params object[] args)
    {
    }

    public void Warn(Exception ex, string format, params object[] args)
    {
    }
    #endregion ILogger interface implementation
  }

#pragma warning disable RCS1102 // Make class static.
  public struct NullLoggerFactory : ILoggerFactory
#pragma warning restore RCS1102 // Make class static.
  {
    public ILogger Create(string name)
    {
      // The name is never used, but it must still be non-null and non-empty, or
      // Requires.NotNullOrEmpty throws.
      Requires.NotNullOrEmpty(name, nameof(name));

      return NullLogger.Logger;
    }

    /// <summary>
    /// The struct has no fields, so its default value is a complete, usable factory.
    /// </summary>
    public static readonly ILoggerFactory Default = default(NullLoggerFactory);
  }
}
