using System;

namespace Dralevio.Framework.Diagnostic {
  /// <summary>
  /// Defines the logging contract for detailed logging.
  /// </summary>
  public interface ILogger {
    /// <summary>
    /// Gets whether debug log level enableld.
    /// </summary>
    bool IsDebugEnabled { get; }

    /// <summary>
    /// Gets whether error log level enableld.
    /// </summary>
    bool IsErrorEnabled { get; }

    /// <summary>
    /// Gets whether info log level enableld.
    /// </summary>
    bool IsInfoEnabled { get; }

    /// <summary>
    /// Gets whether trace log level enableld.
    /// </summary>
    bool IsTraceEnabled { get; }

    /// <summary>
    /// Gets whether warn log level enableld.
    /// </summary>
    bool IsWarnEnabled { get; }

    /// <summary>
    /// Gets whether fatal log level enableld.
    /// </summary>
    bool IsFatalEnabled { get; }

    /// <summary>
    /// Logs at debug log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Debug(string format, params object[] args);

    /// <summary>
    /// Logs the exception at debug log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Debug(Exception ex, string format, params object[] args);

    /// <summary>
    /// Logs at error log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Error(string format, params object[] args);

    /// <summary>
    /// Logs the exception at error log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Error(Exception ex, string format, params object[] args);

    /// <summary>
    /// Logs at fatal log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Fatal(string format, params object[] args);

    /// <summary>
    /// Logs the exception at fatal log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Fatal(Exception ex, string format, params object[] args);

    /// <summary>
    /// Logs at info log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Info(string format, params object[] args);

    /// <summary>
    /// Logs the exception at info log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Info(Exception ex, string format, params object[] args);

    /// <summary>
    /// Logs at trace log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Trace(string format, params object[] args);

    /// <summary>
    /// Logs the exception at trace log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Trace(Exception ex, string format, params object[] args);

    /// <summary>
    /// Logs at warn log level.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Warn(string format, params object[] args);

    /// <summary>
    /// Logs the exception at warn log level.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The message arguments</param>
    void Warn(Exception ex, string format, params object[] args);
  }
}
