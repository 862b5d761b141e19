// Stand-in for NLog.WindowsEventLog's EventLogTarget (package not served): the members the project sets
// (Log, Source, Layout); writes each event to the Windows event log through System.Diagnostics.EventLog.
using System.Diagnostics;

namespace NLog.Targets
{
    public class EventLogTarget : TargetWithLayout
    {
        public string Log { get; set; }

        public string Source { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var type = logEvent.Level >= LogLevel.Error ? EventLogEntryType.Error
                : logEvent.Level == LogLevel.Warn ? EventLogEntryType.Warning : EventLogEntryType.Information;
            using (var log = new EventLog(Log) { Source = Source })
                log.WriteEntry(RenderLogEvent(Layout, logEvent), type);
        }
    }
}
