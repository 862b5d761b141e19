/*
 * Extension methods that attach an ILogger to a JsonRPC MessageServer's events and wrap every
 * logging call so that no exception escapes to the caller. LogRPCSystem subscribes handlers chosen
 * by RPCLogFlags. Most of these handlers gather connection details while the event is raised, then
 * append the actual write to one shared task chain under a lock. As a result, queued log lines are
 * written one after another, in the order they were queued. The Safe* methods all pass through a
 * null check and an exception-swallowing try block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Messages.Client;
using JsonRPC.Messages.Server;
using JsonRPC.Windows.NetPipes.Authorization;

namespace GarmeVan.Common.Contracts.Logger
{
    public static class ILoggerExtensions
    {
        /// <summary>
        /// This is the tail of the write chain. It starts as an already-completed task, so the
        /// first continuation can run at once; each handler then replaces it with its own
        /// continuation.
        /// </summary>
        static System.Threading.Tasks.Task _loggingTask = System.Threading.Tasks.Task.FromResult(0);
        /// <summary>
        /// Guards the read-and-replace of _loggingTask. Without it, two events could chain onto the
        /// same tail, and their writes could run at the same time.
        /// </summary>
        static readonly object _loggingLock = new object();
        /// <summary>
        /// Returns the connection Id, followed by the client executable's path in parentheses. The
        /// path is added only when the connection exposes a process id; any exception while looking
        /// up the process falls back to the Id alone.
        /// </summary>
        public static string GetClientConnectionInfo(this ClientConnection connection)
        {
            if (connection is IClientConnectionProcessIdProvider ipi)
            {
                try
                {
                    // The Process object is disposed once its path has been read.
                    using (var process = Process.GetProcessById(ipi.ProcessId))
                    {
                        var path = process.MainModule.FileName;
                        return $"{connection.Id} ({path})";
                    }
                }
                catch { }
            }

            return $"{connection.Id}";
        }

        /// <summary>
        /// Builds the "allowed group" text for the not-authorized warning. An allowed-executables
        /// authorizator yields its paths, each quoted and joined by "; " (e.g. 'a.exe'; 'b.exe');
        /// any other authorizator yields a fixed text.
        /// </summary>
        private static string GetIdentityInfo(IClientConnectionAuthorizator a)
        {
            if (a is AllowedExecutablesClientConnectionAuthorizator)
            {
                var authorizator = a as AllowedExecutablesClientConnectionAuthorizator;

                return String.Join("; ", authorizator.AllowedPaths.Select(ap => $"'{ap}'").ToArray());
            }

            return "black list (restricted)";
        }
        /// <summary>
        /// Each call adds another set of handlers, so calling it twice for one server would write
        /// every line twice. Client errors are always logged; the other events are logged only when
        /// their flag is set in logFlags.
        /// </summary>
        public static void LogRPCSystem(this ILogger that, MessageServer server, RPCLogFlags logFlags, string logFaclitiy = LogFacilities.Rpc)
        {
            server.ClientError += (a, b, e) =>
            {
                // Errors are written directly on the raising thread, not through the task chain,
                // so they can appear ahead of writes that are still queued.
                that.SafeError(String.Format("Client: {0} - Exception Type: {1} - HResult: {2} - StackTrace: {3}", b.Id, e.GetType().FullName, e.HResult, e.StackTrace), logFaclitiy);
            };

            // The test passes only when every bit of NotAuthorized is present in logFlags.
            if ((logFlags & RPCLogFlags.NotAuthorized) == RPCLogFlags.NotAuthorized)
            {
                server.ClientNotAuthorized += (a, b, c) =>
                {
                    // Connection and authorizator details are resolved before queuing, so the
                    // deferred write uses values captured when the event was raised.
                    var clientConnectionInfo = GetClientConnectionInfo(b);
                    var authorizatorInfo = GetIdentityInfo(c);
                    lock (_loggingLock)
                    {
                        // ContinueWith runs after the previous write however it ended, and the new
                        // continuation becomes the tail for the next event.
                        _loggingTask = _loggingTask.ContinueWith(t =>
                        {
                            that.SafeWarn($"{clientConnectionInfo} not authorized to register. Allowed group is {authorizatorInfo}", logFaclitiy);
                        });
                    }
                };
            }

            if ((logFlags & RPCLogFlags.ConnectionState) == RPCLogFlags.ConnectionState)
            {
                server.ClientDisconnected += (a, b) =>
                {
                    var clientConnectionInfo = GetClientConnectionInfo(b);
                    lock (_loggingLock)
                    {
                        _loggingTask = _loggingTask.ContinueWith(t =>
                        {
                            that.SafeInfo($"{clientConnectionInfo} disconnected.", logFaclitiy);
                        });
                    }
                };

                server.ClientConnected += (a, b) =>
                {
                    var clientConnectionInfo = GetClientConnectionInfo(b);
                    lock (_loggingLock)
                    {
                        _loggingTask = _loggingTask.ContinueWith(t =>
                        {
                            that.SafeInfo($"{clientConnectionInfo} connected.", logFaclitiy);
                        });
                    }
                };
            }

            // Message logging needs a Handler to subscribe to; when Handler is null, the Messages
            // flag has no effect.
            if (server.Handler != null && (logFlags & RPCLogFlags.Messages) == RPCLogFlags.Messages)
            {
                server.Handler.RequestReceived += (request) =>
                {
                    if (request != null)
                    {
                        // Requests whose method name contains "LoggingServer.WriteLog" are
                        // skipped, so log writes arriving over RPC do not each add another log
                        // line.
                        if (!request.Method.Contains("LoggingServer.WriteLog"))
                        {
                            // ClientConnection.Current is read while the event is being raised,
                            // not inside the continuation that runs later.
                            var clientConnectionInfo = GetClientConnectionInfo(ClientConnection.Current);
                            lock (_loggingLock)
                            {
                                _loggingTask = _loggingTask.ContinueWith(t =>
                                {
                                    // The request is turned into text only when the continuation
                                    // runs, which keeps that work off the event thread.
                                    var requestString = request.ToString();
                                    that.SafeInfo($"<<<< MESSAGE RECEIVED from CLIENT {clientConnectionInfo} : {requestString} >>>>", logFaclitiy);
                                });
                            }
                        }
                    }
                };

                server.Handler.ResponseReady += (response) =>
                {
                    if (response != null)
                    {
                        var clientConnectionInfo = GetClientConnectionInfo(ClientConnection.Current);
                        lock (_loggingLock)
                        {
                            _loggingTask = _loggingTask.ContinueWith(t =>
                            {
                                var responseString = response.ToString();
                                // A response carrying an Error is logged at error level; any other
                                // response is logged at info level.
                                if (response.Error != null)
                                    that.SafeError($">>>> MESSAGE SENT to CLIENT {clientConnectionInfo} : {responseString} >>>>", logFaclitiy);
                                else
                                {
                                    that.SafeInfo($">>>> MESSAGE SENT to CLIENT {clientConnectionInfo} : {responseString} >>>>", logFaclitiy);
                                }
                            });
                        }
                    }
                };
            }
        }
        #region SafeLog logging methods
        /// <summary>
        /// Tries to call Info() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeInfo(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            // Each Safe* wrapper fixes the level and forwards the call to SafeLog.
            SafeLog(logger, LogLevel.Info, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Error() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeError(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            SafeLog(logger, LogLevel.Error, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Warn() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeWarn(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            SafeLog(logger, LogLevel.Warning, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Debug() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeDebug(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            SafeLog(logger, LogLevel.Debug, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Verbose() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeVerbose(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            SafeLog(logger, LogLevel.Verbose, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Fatal() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeFatal(this ILogger logger, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            // SafeFatal maps to the ShouldNotHappen level.
            SafeLog(logger, LogLevel.ShouldNotHappen, text, facility, type, parameters);
        }

        /// <summary>
        /// Tries to call Log() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeLog(this ILogger logger, LogLevel level, string text, string facility = null, LogType type = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null)
        {
            // A null logger makes this a no-op, and any exception from Log is swallowed, so
            // callers, including the RPC event handlers, never fail because of logging.
            try 
            {
                if(logger != null)
                    logger.Log(level, text, facility, type, parameters);
            }
            catch
            {
                //nothing to do here
            }
        }

        /// <summary>
        /// Tries to call WriteLog() method of source. If fails - no exception thrown
        /// </summary>
        public static void SafeWriteLog(this ILogger logger, LogEntry logEntry)
        {
            // Uses the same null check and exception swallowing as SafeLog, but passes a prebuilt
            // LogEntry through unchanged.
            try
            {
                if (logger != null)
                    logger.WriteLog(logEntry);
            } 
            catch 
            {
                //nothing to do here
            }
        }
        #endregion
    }
}
