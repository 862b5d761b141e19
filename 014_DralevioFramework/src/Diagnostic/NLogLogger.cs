/*
 * Adapts an NLog Logger to the ILogger interface. Each level method picks the matching NLog fluent
 * builder and passes it to WriteLog, which adds the formatted message, a stack trace, an optional
 * exception and the optional property dictionary, then writes the event. The struct holds only the
 * inner logger and that dictionary, so copies of it log to the same logger with the same
 * properties. The Is*Enabled checks forward directly to the inner logger, so callers can skip
 * costly formatting for levels NLog would drop.
 */
using System;
using System.Collections;
using Microsoft;
using NLog;
using NLog.Fluent;

namespace Dralevio.Framework.Diagnostic
{
#pragma warning disable RCS1102 // Make class static.
  public struct NLogLogger : ILogger
#pragma warning restore RCS1102 // Make class static.
  {
    /// <summary>
    /// Requires.NotNull throws when innerLogger is null; props may be null, and then events carry
    /// no extra properties.
    /// </summary>
    public NLogLogger(Logger innerLogger, IDictionary? props)
    {
      Requires.NotNull(innerLogger, nameof(innerLogger));

      this._innerLogger = innerLogger;
      this._props = props;
    }

    /// <summary>
    /// Looks the logger up by name through NLog's LogManager and attaches no extra properties.
    /// </summary>
    public NLogLogger(string loggerName)
    {
      this._innerLogger = NLog.LogManager.GetLogger(loggerName);
      this._props = null;
    }

    #region ILogger interface implementation

    public bool IsDebugEnabled => this._innerLogger.IsDebugEnabled;

    public bool IsErrorEnabled => this._innerLogger.IsErrorEnabled;

    public bool IsFatalEnabled => this._innerLogger.IsFatalEnabled;

    public bool IsInfoEnabled => this._innerLogger.IsInfoEnabled;

    public bool IsTraceEnabled => this._innerLogger.IsTraceEnabled;

    public bool IsWarnEnabled => this._innerLogger.IsWarnEnabled;

    public void Debug(string format, params object[] args) => this.WriteLog(this._innerLogger.Debug(), format, args);

    public void Debug(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Debug(), format, args, ex);

    public void Error(string format, params object[] args) => this.WriteLog(this._innerLogger.Error(), format, args);

    public void Error(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Error(), format, args, ex);

    public void Fatal(string format, params object[] args) => this.WriteLog(this._innerLogger.Fatal(), format, args);

    public void Fatal(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Fatal(), format, args, ex);

    public void Info(string format, params object[] args) => this.WriteLog(this._innerLogger.Info(), format, args);

    public void Info(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Info(), format, args, ex);

    public void Trace(string format, params object[] args) => this.WriteLog(this._innerLogger.Trace(), format, args);

    public void Trace(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Trace(), format, args, ex);

    public void Warn(string format, params object[] args) => this.WriteLog(this._innerLogger.Warn(), format, args);

    public void Warn(Exception ex, string format, params object[] args) => this.WriteLog(this._innerLogger.Warn(), format, args, ex);

    /// <summary>
    /// Every level method funnels here, so any change to what an event carries applies to all six
    /// levels at once.
    /// </summary>
    private void WriteLog(LogBuilder builder, string format, object[] args, Exception? exception = null)
    {
      builder.Message(format, args);

      // The trace is captured inside WriteLog, so frame index 2 skips WriteLog and the level
      // method (for example Debug) and points at the code that called the logger.
      builder.StackTrace(new System.Diagnostics.StackTrace(), 2);

      if (exception != null)
      {
        builder.Exception(exception);
      }

      if (this._props != null)
      {
        // The same dictionary is attached to every event written through this instance.
        builder.Properties(this._props);
      }

      builder.Write();
    }

    #endregion ILogger interface implementation

    private readonly Logger _innerLogger;
    private readonly IDictionary? _props;
  }
}
