/*
 * Forwards Windows Event Log entries into an ILogManager. Start queues a thread-pool setup that
 * opens an EventLog per channel and replays, in time order, entries newer than the log manager's
 * last message time (or the last two minutes). It then flushes entries that arrived during setup
 * and switches on live forwarding. Each live entry first re-reads configuration, which can change
 * the minimum level and add or drop channel watchers. The entry is then mapped to a level, a
 * property dictionary and a formatted message. m_Lock guards the watcher and channel arrays, the
 * pre-enable buffer and the disposed flag.
 */
using Dralevio.Configuration;
using Microsoft;
using Dralevio.Longinus.Client.Common;
using Dralevio.Longinus.Client.Configuration;
using Dralevio.Framework.Diagnostic;
using Dralevio.Common.LogMessages;
using Dralevio.Configuration.Manager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace Dralevio.Longinus.Client
{
    /// <summary>
    /// A container class for Dralevio.Longinus.Client EventLogListener, which provides a way to create a pipe from
    /// Windows Event Log to an ILogManager, so local software can transmit messages to the central log. It can selectively map
    /// GarmeVan's logs.
    /// </summary>
    internal sealed class WindowsEventLogListener : IOperationSystemEventLogListener, IDisposable
    {
        private static readonly ILogger m_Logger = LoggerFactory.Default.Create<WindowsEventLogListener>();

        private readonly ILogManager m_LogManager;

        /// <summary>
        /// Minimum level an entry must reach to be forwarded; ConfigureFresh reassigns it outside
        /// m_Lock on every live entry.
        /// </summary>
        private e_LogLevel m_Level;

        private readonly IConfigurationManager m_ConfigurationManager; // For change tracking

        private readonly String m_ParentScope; // Configuration manager scope + element Name to contact the manager for changes.
        private readonly String m_ElementName;

        /// <summary>
        /// After setup this is index-aligned with m_Watchers, and ConfigureFresh relies on that to
        /// reuse the watcher of a channel that stays configured.
        /// </summary>
        private String[] m_Channels;

        /// <summary>
        /// Null until SetupWorkItem finishes and again after Dispose; Start, Stop and IsRunning
        /// treat null as "setup not completed".
        /// </summary>
        private SourceListener[] m_Watchers;

        private Boolean m_Disposed;

        private Boolean m_Stopped;

        /// <summary>
        /// Stays false until the replayed and buffered entries have been forwarded; while false,
        /// OnEntryWritten queues into m_PreEnableEvents so live entries are not written ahead of
        /// older replayed ones.
        /// </summary>
        private Boolean m_EventRecordWrittenEnabled;

        private readonly Object m_Lock = new Object();
        private readonly List<KeyValuePair<String, EventLogEntry>> m_PreEnableEvents = new();

        /// <summary>
        /// Without a configuration manager, ConfigureFresh gets a null config, so the level and
        /// channel list given here stay in force.
        /// </summary>
        public WindowsEventLogListener(ILogManager logManager, String[] channels, e_LogLevel level)
        {
            Requires.NotNull(logManager);

            m_LogManager = logManager;
            m_Level = level;
            m_Channels = channels;
        }

        public WindowsEventLogListener(ILogManager logManager, IConfigurationManager configManager, String element_scope, String element_name)
        {
            Requires.NotNull(logManager);
            Requires.NotNull(configManager);

            m_LogManager = logManager;

            m_ConfigurationManager = configManager;
            m_ParentScope = element_scope;
            m_ElementName = element_name;

            // Set first because CalculateNewLogLevel falls back to m_Level, so a missing or
            // unrecognised LogLevel setting leaves the level at Error.
            m_Level = e_LogLevel.Error;
            var config = m_ConfigurationManager.TryGetElement<WindowsEventLoggerConfiguration>(m_ParentScope, m_ElementName);
            m_Level = CalculateNewLogLevel(config);
            // m_Channels is still null at this point, so a missing configuration element yields
            // both the Application and System logs.
            m_Channels = CalculateNewChannels(config);
        }

        /// <summary>
        /// If setup already ran, this re-enables the existing watchers in place; otherwise setup is
        /// queued on the thread pool, so the listener is not yet running when Start returns.
        /// </summary>
        public void Start()
        {
            lock (m_Lock)
            {
                m_Stopped = false;
                if (m_Watchers != null)
                {
                    foreach (var watcher in m_Watchers)
                        watcher.SetListening(true);
                    return;
                }
            }

            ThreadPool.QueueUserWorkItem(SetupWorkItem);
        }

        public Boolean IsRunning()
        {
            return m_Watchers != null && !m_Stopped;
        }

        /// <summary>
        /// Watchers stay open and are only unsubscribed, so Start can resume them; before setup has
        /// completed this does nothing.
        /// </summary>
        public void Stop()
        {
            if (m_Watchers == null)
                return;

            lock (m_Lock)
            {
                m_Stopped = true;
                foreach (var watcher in m_Watchers)
                    watcher.SetListening(false);
            }
        }

        private void SetupWorkItem(Object state)
        {
            // Connect to the EventLog, so we receive the new messages in real time.

            var hasLastMessageTime = m_LogManager.TryGetLastMessageTime(out DateTime lastRecordTimestamp);
            // With no last-message time, an entry written three minutes ago is not replayed, while
            // one written one minute ago is.
            if (!hasLastMessageTime)
                lastRecordTimestamp = DateTime.UtcNow.AddMinutes(-2);

            m_Logger.Debug("Init", hasLastMessageTime, lastRecordTimestamp);
            var replayedEvents = new List<KeyValuePair<String, EventLogEntry>>();

            lock (m_Lock)
            {
                // If Dispose ran before this work item, no EventLog objects are created at all.
                if (m_Disposed)
                    return;

                var watchers = new List<SourceListener>();
                var newChannels = new List<String>();
                // A channel whose EventLog cannot be opened is logged and left out of both new
                // arrays, which keeps them aligned by index.
                foreach (var channel in m_Channels)
                {
                    try
                    {
                        var eventLog = new EventLog(channel);
                        var watcher = new SourceListener(channel, eventLog, CreateEntryHandler(channel));
                        foreach (EventLogEntry evtRecord in eventLog.Entries) // To do history replay
                        {
                            // TimeWritten is local time, so it is converted to UTC before
                            // comparing with the cutoff.
                            if (evtRecord.TimeWritten.ToUniversalTime() > lastRecordTimestamp)
                                replayedEvents.Add(new KeyValuePair<String, EventLogEntry>(channel, evtRecord));
                        }

                        watchers.Add(watcher);
                        newChannels.Add(channel);

                        // A handler fired from here blocks on m_Lock until setup releases it, then
                        // sees the flag still false and goes into the pre-enable buffer.
                        watcher.SetListening(true);
                    }
                    catch (Exception e)
                    {
                        m_Logger.Info(e, "Failed to create EventLog object for source {0}. Exception message: {1}", channel, e.Message);
                    }
                }

                m_Watchers = watchers.ToArray();
                m_Channels = newChannels.ToArray();
            }

            if (replayedEvents.Count > 0)
            {
                // Entries are historically chronological, so replay them so.
                replayedEvents.Sort(static (l, r) =>
                {
                    if (l.Value.TimeWritten < r.Value.TimeWritten)
                        return -1;
                    if (l.Value.TimeWritten > r.Value.TimeWritten)
                        return 1;
                    else
                        return 0;
                });

                foreach (KeyValuePair<String, EventLogEntry> evtEntry in replayedEvents)
                    MapMessageToLogManager(evtEntry.Key, evtEntry.Value);
            }

            // The buffered entries are flushed and the flag is set under one lock, so a racing
            // handler either lands in the buffer before the flush or sees the flag already set.
            lock (m_Lock)
            {
                foreach (var prepEvent in m_PreEnableEvents)
                {
                    MapMessageToLogManager(prepEvent.Key, prepEvent.Value);
                }

                m_PreEnableEvents.Clear();

                m_EventRecordWrittenEnabled = true;
            }
        }

        /// <summary>
        /// Captures the channel name for the shared OnEntryWritten; SourceListener keeps this exact
        /// delegate instance so it can later be unsubscribed.
        /// </summary>
        private EntryWrittenEventHandler CreateEntryHandler(String sourceName)
        {
            return (sender, e) => OnEntryWritten(sourceName, e.Entry);
        }

        internal void OnEntryWritten(String sourceName, EventLogEntry evtEntry)
        {
            // The unlocked read avoids taking the lock for every entry once forwarding is enabled;
            // the re-check under the lock decides between buffering and forwarding.
            if (m_EventRecordWrittenEnabled == false)
            {
                lock (m_Lock)
                {
                    if (m_EventRecordWrittenEnabled == false)
                    {
                        m_PreEnableEvents.Add(new KeyValuePair<String, EventLogEntry>(sourceName, evtEntry));
                        return;
                    }
                }
            }

            // Configuration is re-read for every live entry, before mapping, so a changed level
            // already applies to this entry; replayed and buffered entries skip this step.
            ConfigureFresh();

            MapMessageToLogManager(sourceName, evtEntry);
        }

        private void MapMessageToLogManager(String sourceName, EventLogEntry evtEntry)
        {
            if (m_Disposed)
                return;

            Dictionary<String, String> messageProperties = null;

            // Any entry type not covered by the switch stays at Info.
            e_LogLevel level = e_LogLevel.Info;
            try
            {
                switch (evtEntry.EntryType)
                {
                    case EventLogEntryType.Error:
                        level = e_LogLevel.Error;
                        break;
                    case EventLogEntryType.Warning:
                        level = e_LogLevel.Warn;
                        break;
                    case EventLogEntryType.Information:
                        level = e_LogLevel.Info;
                        break;
                    case EventLogEntryType.SuccessAudit:
                        level = e_LogLevel.Trace;
                        break;
                    case EventLogEntryType.FailureAudit:
                        level = e_LogLevel.Info;
                        break;
                }

                // When the configured level is Disable, this check never drops an entry.
                if (level < m_Level && m_Level != e_LogLevel.Disable)
                    return;

                messageProperties = new Dictionary<String, String>
                {
                    {Constants.PROPERTY_EVENTLOG_CATEGORY, evtEntry.Category},
                    {Constants.PROPERTY_EVENTLOG_CATEGORY_NR, XmlConvert.ToString(evtEntry.CategoryNumber)},
                    {Constants.PROPERTY_EVENTLOG_INDEX, XmlConvert.ToString(evtEntry.Index)},
                    {Constants.PROPERTY_EVENTLOG_INSTANCE_ID, evtEntry.InstanceId.ToString(NumberFormatInfo.InvariantInfo)}
                };

                // Failure on UserName is caught on its own, so the source, offset and date
                // properties are still added.
                try
                {
                    messageProperties.Add(Constants.PROPERTY_EVENTLOG_USER_NAME, evtEntry.UserName);
                }
                catch (SystemException) // UserName can be null and cause a NullReferenceException
                {
                } 

                messageProperties.Add(Constants.PROPERTY_EVENTLOG_SOURCE, evtEntry.Source);

                // The offset is written in minutes; for example, a zone two hours ahead of UTC
                // gives "120".
                var offset = TimeZone.CurrentTimeZone.GetUtcOffset(evtEntry.TimeGenerated);
                messageProperties.Add(Constants.PROPERTY_EVENTLOG_OFFSET, offset.TotalMinutes.ToString(NumberFormatInfo.InvariantInfo));
                messageProperties.Add(Constants.PROPERTY_EVENTLOG_DATE, evtEntry.TimeGenerated.ToUniversalTime().ToString(DateTimeFormatInfo.InvariantInfo));
            }
            catch (Exception e)
            {
                // If building the properties failed, the same level filter is reapplied, because
                // the early return may not have been reached. The message is then written with
                // whatever properties were added, or with null if the dictionary was never
                // created.
                if (level < m_Level && m_Level != e_LogLevel.Disable)
                    return;

                m_Logger.Debug(e, "Failed to prepare system properties! Exception message: " + e.Message);
            }

            try
            {
                // Message displayed == GarmeVan.Remote.Server %message% %eventlog.short_date% %eventlog.short_time% %eventlog.source% %eventlog.message%

                m_LogManager.Write((Int16)evtEntry.InstanceId,
                    level,
                    Tags.OS + sourceName,
                    $"{evtEntry.TimeGenerated.ToLocalTime().ToShortDateString()} {evtEntry.TimeGenerated.ToLocalTime().ToShortTimeString()} {evtEntry.Source} {evtEntry.Message}",
                    messageProperties);

                // Runs after the main write, so any extra record follows the original entry.
                InspectGarmeVanAbnormalExit(sourceName, evtEntry, messageProperties);
            }
            catch (Exception e)
            {
                m_Logger.Warn(e, "Failed to create log message for GarmeVan. Exception message: " + e.Message);
            }
        }

        private void InspectGarmeVanAbnormalExit(String sourceName, EventLogEntry evtEntry, Dictionary<String, String> messageProperties)
        {
            // Only entries from the System channel are inspected.
            if (!String.Equals(sourceName, Constants.EVENTLOG_NAME_SYSTEM, StringComparison.OrdinalIgnoreCase))
                return;

            // Instance ids are compared after masking with 0x3FFFFFFF: 6008 matches from any
            // source, while 1003 matches only for the named source. Each match adds one Error
            // record with id 1003 that reuses the same properties.
            if ((evtEntry.InstanceId & 0x3FFFFFFF) == 6008 ||
                ((evtEntry.InstanceId & 0x3FFFFFFF) == 1003 && evtEntry.Source == "GarmeVan"))
            {
                var shortDate = evtEntry.TimeGenerated.ToLocalTime().ToShortDateString();
                var shortTime = evtEntry.TimeGenerated.ToLocalTime().ToShortTimeString();

                // Add a new record because GarmeVan crashed
                m_LogManager.Write(1003, e_LogLevel.Error,
                    Tags.OS + sourceName,
                    $"{shortDate} {shortTime} {evtEntry.Source} Application Shutdown: Unexpected Termination",
                    messageProperties);
            }
        }

        /// <summary>
        /// Applies configuration changes to the live setup by rebuilding the watcher set only when
        /// the set of channels differs.
        /// </summary>
        private void ConfigureFresh()
        {
            // Fetch new config before we start assignments to save time.
            var config = m_ConfigurationManager?.TryGetElement<WindowsEventLoggerConfiguration>(m_ParentScope, m_ElementName);

            var channels = CalculateNewChannels(config);
            m_Level = CalculateNewLogLevel(config);

            String[] modifiedChannels;
            lock (m_Lock)
            {
                if (m_Disposed)
                    return;

                modifiedChannels = new String[m_Channels.Length];
                Array.Copy(m_Channels, modifiedChannels, m_Channels.Length);
            }

            // Same-length lists are compared by membership only, so {Application, System} against
            // {System, Application} returns early; a change in length always rebuilds.
            if (channels.Length == modifiedChannels.Length)
            {
                // Compare if they are different.
                var haveDifferences = false;
                foreach (var chn in channels)
                {
                    if (Array.IndexOf(modifiedChannels, chn) != -1)
                        continue;
                    haveDifferences = true;
                    break;
                }
                if (!haveDifferences)
                    return;
            }

            // Do modifications in the real-time setup.
            SourceListener[] oldWatchers;
            lock (m_Lock)
            {
                if (m_Disposed)
                    return;

                oldWatchers = m_Watchers;
                var newChannels = new List<String>();
                var watchers  = new List<SourceListener>();

                // A kept channel reuses its watcher, and its old slot is blanked to an empty
                // string and null so the close loop below skips it. Only watchers of dropped
                // channels are closed, and new channels get a fresh, listening watcher.
                foreach (var channel in channels)
                {
                    var idx = Array.IndexOf(m_Channels, channel);
                    if (idx == -1)
                    {
                        var evtLog = new EventLog(channel);
                        var watcher = new SourceListener(channel, evtLog, CreateEntryHandler(channel));
                        watcher.SetListening(true);

                        newChannels.Add(channel);
                        watchers.Add(watcher);
                    }
                    else
                    {
                        newChannels.Add(channel);
                        watchers.Add(m_Watchers[idx]);

                        m_Channels[idx] = String.Empty;
                        m_Watchers[idx] = null;
                    }
                }

                m_Channels = newChannels.ToArray();
                m_Watchers = watchers.ToArray();
            }

            // Old watchers are closed outside the lock; a failure closing one is logged and the
            // rest are still closed.
            foreach (var eventLog in oldWatchers)
            {
                if (eventLog == null)
                    continue;
                try
                {
                    eventLog.StopAndClose();
                }
                catch (Exception e)
                {
                    m_Logger.Warn(e, "Event Log failed to close: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower, and "warning" maps to Warn. An
        /// unrecognised string such as "trace" keeps the current level.
        /// </summary>
        private e_LogLevel CalculateNewLogLevel(WindowsEventLoggerConfiguration config)
        {
            if (config == null || String.IsNullOrEmpty(config.LogLevel))
                return m_Level;

            // Very specific thing here. We are matching strings here instead of using a type converter.
            // This is done for performance as we are doing it after each config change, supposedly very often.
            switch (config.LogLevel.ToLower())
            {
                case "error":
                    return e_LogLevel.Error;
                case "warning":
                    return e_LogLevel.Warn;
                case "debug":
                    return e_LogLevel.Debug;
                case "info":
                    return e_LogLevel.Info;
                case "none":
                    return e_LogLevel.Disable;
                case "fatal":
                    return e_LogLevel.Fatal;
                default:
                    return m_Level;
            }
        }

        /// <summary>
        /// With a config, the result holds exactly the logs whose flags are set, and can be empty.
        /// Without one, it is a copy of the current channels, or both logs if none exist yet; the
        /// copy keeps callers from altering m_Channels.
        /// </summary>
        private String[] CalculateNewChannels(WindowsEventLoggerConfiguration config)
        {
            var sources = new List<String>();

            if (config != null)
            {
                if (config.Application)
                    sources.Add(Constants.EVENTLOG_NAME_APPLICATION);
                if (config.System)
                    sources.Add(Constants.EVENTLOG_NAME_SYSTEM);
            }
            else
            {
                lock (m_Lock)
                {
                    if (m_Channels == null)
                        return [Constants.EVENTLOG_NAME_APPLICATION, Constants.EVENTLOG_NAME_SYSTEM];

                    var ret = new String[m_Channels.Length];
                    Array.Copy(m_Channels, ret, m_Channels.Length);
                    return ret;
                }
            }

            return sources.ToArray();
        }

        public void Close2()
        {
            Dispose();
        }

        /// <summary>
        /// Closes every watcher and sets m_Disposed under the lock; setup, ConfigureFresh and
        /// MapMessageToLogManager check that flag and then do nothing. A second call skips the
        /// closing because m_Watchers is already null.
        /// </summary>
        public void Dispose()
        {
            lock (m_Lock)
            {
                if (m_Watchers != null)
                {
                    foreach (var eventLogWatcher in m_Watchers)
                    {
                        try
                        {
                            eventLogWatcher.StopAndClose();
                        }
                        catch (Exception e)
                        {
                            m_Logger.Warn(e, "Event Log failed to close: " + e.Message);
                        }
                    }

                    m_Watchers = null;
                }

                m_Disposed = true;
            }

            m_Logger.Info("Disposed Dralevio.Longinus.Client.WindowsEventLogger");
        }

        /// <summary>
        /// Pairs one EventLog with its entry handler, so subscribing and unsubscribing always use
        /// the same delegate.
        /// </summary>
        private sealed class SourceListener
        {
            private readonly String m_SourceName;
            private readonly EventLog m_EventLog;
            private readonly EntryWrittenEventHandler m_EntryHandler;

            internal SourceListener(String sourceName, EventLog eventLog, EntryWrittenEventHandler entryHandler)
            {
                m_SourceName = sourceName;
                m_EventLog = eventLog;
                m_EntryHandler = entryHandler;
            }

            internal String GetSourceName()
            {
                return m_SourceName;
            }

            internal EventLog GetEventLog()
            {
                return m_EventLog;
            }

            internal EntryWrittenEventHandler GetEntryHandler()
            {
                return m_EntryHandler;
            }

            internal void SetListening(Boolean listening)
            {
                // EnableRaisingEvents doubles as the subscribed flag, so repeating a call with the
                // same value neither adds the handler twice nor removes it when it is absent.
                if (listening == GetEventLog().EnableRaisingEvents)
                    return;

                if (listening)
                    GetEventLog().EntryWritten += GetEntryHandler();
                else
                    GetEventLog().EntryWritten -= GetEntryHandler();

                GetEventLog().EnableRaisingEvents = listening;
            }

            /// <summary>
            /// Unsubscribes before closing, so the handler is detached from the log before Close
            /// runs.
            /// </summary>
            internal void StopAndClose()
            {
                SetListening(false);
                GetEventLog().Close();
            }
        }
    }
}
