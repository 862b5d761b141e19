/*
 * Logging contract layered on ILogGenerator. Entries are written prebuilt through WriteLog, by
 * explicit level through Log, or through one shorthand per level, while Context offers the chained
 * ILogContext route instead. Every writing method is marked IgnoreDuplex; Context carries no RPC
 * attribute.
 */
using JsonRPC;
using System;
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Logger
{
    public interface ILogger : ILogGenerator
    {
        ILogContext Context { get; }

        [RPC(IgnoreDuplex = true)]
        void WriteLog(LogEntry logEntry);

        /// <summary>
        /// dateTimeUTC is optional and nullable; this is the only method here that accepts a
        /// timestamp, since the shorthands below take none.
        /// </summary>
        [RPC(IgnoreDuplex = true)]
        void Log(LogLevel level, string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = default(DateTime?));

        /// <summary>
        /// No shorthand exists for LogLevel.Fatal; it equals ShouldNotHappen, so that method covers
        /// it.
        /// </summary>
        [RPC(IgnoreDuplex = true)]
        void Verbose(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

        [RPC(IgnoreDuplex = true)]
        void Debug(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

        [RPC(IgnoreDuplex = true)]
        void Info(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

        [RPC(IgnoreDuplex = true)]
        void Warn(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

        [RPC(IgnoreDuplex = true)]
        void Error(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

        [RPC(IgnoreDuplex = true)]
        void ShouldNotHappen(string message, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null);

    }
}
