/*
 * Queues log entries from callers and forwards them on a dedicated background thread to a logging
 * service proxy. WriteLog only appends to a locked queue and signals the thread. The thread drains
 * the whole queue in batches and raises LogGenerated for each entry; the handler wired in the
 * constructor sends the entry to the service. An optional in-memory cache keeps recent entries for
 * CachedLogEntries. Dispose stops the thread after a final drain.
 */
namespace GarmeVan.Modules.Logger
{
    using Contracts.Logger;
    using GarmeVan.Common;
    using GarmeVan.Common.Contracts.Logger;
    using GarmeVan.Common.Contracts.Service;
    using JsonRPC;
    using GarmeVan.Watchdog;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using LogLevel = Common.Contracts.Logger.LogLevel;


    public class Logger : LoggerBase, Contracts.Logger.ILogger, GarmeVan.Common.Contracts.Logger.ILogger, ILogGenerator, IDisposable
    {
        /// <summary>
        /// Holds entries for CachedLogEntries only while CacheLogMessages is on; it is separate
        /// from the send queue.
        /// </summary>
        readonly List<LogEntry> logEntryCache = new List<LogEntry>();
        readonly ManualResetEventSlim stopLogThreadEvent = new ManualResetEventSlim(false);
        readonly AutoResetEvent newLogsInQueue = new AutoResetEvent(false);
        readonly List<LogEntry> logQueue = new List<LogEntry>();
        /// <summary>
        /// True only when this instance created the message client and so must dispose it.
        /// </summary>
        private readonly bool stopMessageClient;
        private readonly MessageClient serviceMessageClient;
        private readonly IGarmeVanServiceLogger logger;
        private readonly Thread logThread;
        private bool cacheLogMessages;
        private LogLevel minLogLevel;
        static readonly TimeSpan maxLogEntryCachedTime = TimeSpan.FromHours(1);

        /// <summary>
        /// The thread starts before the proxy is fetched. If the client is not started yet, logger
        /// stays null and queued entries are passed over by the null-conditional call.
        /// </summary>
        public Logger(MessageClient serviceMessageClient, string defaultFacility = null) : base(defaultFacility)
        {
            this.serviceMessageClient = serviceMessageClient;

            LogGenerated += Logger_LogGenerated;

            logThread = new Thread(LogThread) { Name = "LogThread" };
            logThread.Start();

            if (serviceMessageClient.IsStarted)
                logger = serviceMessageClient.GetProxy<IGarmeVanServiceLogger>();
        }

        /// <summary>
        /// The message client created here is owned by this instance; Start is attempted after the
        /// base constructor has already started the thread.
        /// </summary>
        public Logger(string defaultFacility) : this(new PingableMessageClient(GarmeVan.Common.Module.MessageServerNames.Service, "ServiceEndpointName"), defaultFacility)
        {
            stopMessageClient = true;
            if (serviceMessageClient.Start(int.MaxValue, false))
                logger = serviceMessageClient.GetProxy<IGarmeVanServiceLogger>();
        }

        /// <summary>
        /// Setting the stop event lets the thread drain once more before Join returns, and only
        /// then is an owned client disposed.
        /// </summary>
        public void Dispose()
        {
            stopLogThreadEvent.Set();
            logThread.Join();
            if (stopMessageClient)
                serviceMessageClient.Dispose();
        }

        public LogLevel MinLogLevel
        {
            get => minLogLevel;
            set
            {
                minLogLevel = value;
                // The level is pushed to the service only when a proxy exists.
                if (logger != null)
                    logger.MinLogLevelForGarmeVanLog = value;
            }
        }

        public bool CacheLogMessages
        {
            get => cacheLogMessages;
            set
            {
                cacheLogMessages = value;
                if (!value)
                    lock (logEntryCache)
                        logEntryCache.Clear();
            }
        }

        public LogEntry[] CachedLogEntries
        {
            get
            {
                lock (logEntryCache)
                    return logEntryCache.ToArray();
            }
        }

        public void DeleteArchivedFilesOlderThan(int deleteArchivedLogFilesOlderThanDays)
        {
            logger?.DeleteArchivedFilesOlderThan(deleteArchivedLogFilesOlderThanDays);
        }

        public override void WriteLog(LogEntry logEntry)
        {
            FixLogEntry(ref logEntry);
            lock (logQueue)
                logQueue.Add(logEntry);
            newLogsInQueue.Set();
            if (!CacheLogMessages)
                return;
            lock (logEntryCache)
            {
                // Once the cache holds more than 500 entries and its oldest is over an hour old,
                // one oldest entry is dropped per write.
                if (logEntryCache.Count > 0 && logEntryCache.Count > 500 && logEntryCache[0].TimeUTC < DateTime.UtcNow - maxLogEntryCachedTime)
                    logEntryCache.RemoveAt(0);
                logEntryCache.Add(logEntry);
            }
        }

        private void LogThread()
        {
            // WaitAny returns index 1 for the stop event, which ends the loop; any other wake
            // drains the queue.
            while (1 != WaitHandle.WaitAny(new WaitHandle[] { newLogsInQueue, stopLogThreadEvent.WaitHandle }))
                LogFromQueue();
            // Catches entries queued between the last drain and the stop signal.
            LogFromQueue();
        }

        private void LogFromQueue()
        {
            LogEntry[] logEntries;
            lock (logQueue)
            {
                // Copying and clearing under the lock lets writers keep adding while this batch is
                // forwarded.
                logEntries = logQueue.ToArray();
                logQueue.Clear();
            }
            foreach (var logEntry in logEntries)
                FireLogGenerated(logEntry);
        }

        private void Logger_LogGenerated(LogEntry entry)
        {
            // Failures in the service call are swallowed so they do not propagate out of the
            // handler.
            try
            {
                logger?.Log(entry.Level, entry.Text, entry.Facility, entry.Type, entry.Parameters, entry.TimeUTC);
            }
            catch
            {
                // ignored
            }
        }
    }
}
