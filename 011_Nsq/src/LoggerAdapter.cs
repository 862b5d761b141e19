/*
 * Adapts NsqSharp's logger interface to the framework logger, mapping Debug, Info, Warning, Error
 * and Critical to their matching methods. Flush has nothing to do because each message is written
 * straight through.
 */
using System.Diagnostics;
using Microsoft;
using NsqSharp.Core;

internal sealed  class LoggerAdapter : ILogger
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dralevio.Framework.Diagnostic.ILogger logger;

    public LoggerAdapter(Dralevio.Framework.Diagnostic.ILogger logger)
    {
        Requires.NotNull(logger, nameof(logger));
        this.logger = logger;
    }
    public void Flush()
    {
    }
    public void Output(LogLevel level, string message)
    {
        switch (level)
        {
            case LogLevel.Debug:
                logger.Debug(message);
                break;
            case LogLevel.Info:
                logger.Info(message);
                break;
            case LogLevel.Warning:
                logger.Warn(message);
                break;
            case LogLevel.Error:
                logger.Error(message);
                break;
            case LogLevel.Critical:
                logger.Fatal(message);
                break;
            // Any level outside the five named ones is logged at Trace.
            default:
                logger.Trace(message);
                break;
        }
    }
}
