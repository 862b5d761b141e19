/*
 * Provides the shared plumbing for loggers: Log and the level methods build a LogEntry, substitute
 * the default facility when the caller passes null, and hand the entry to the subclass's WriteLog.
 * The constructor creates a LogContext over this logger with the default facility, Info level and
 * generic type. Subclasses can call FixLogEntry to fill a missing facility or text before output,
 * and FireLogGenerated to notify LogGenerated subscribers, whose handler list is updated without
 * locks.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Common
{
    public abstract class LoggerBase : ILogger, ILogGenerator
    {
        /// <summary>
        /// Fallback facility for every call that passes a null facility; the constructor replaces a
        /// null argument with "GarmeVan", so this field is never null.
        /// </summary>
        private readonly string _defaultFacility;
        private readonly LogContext _context;
        /// <summary>
        /// Backing delegate for LogGenerated; the custom add and remove accessors replace it
        /// atomically, so subscriptions made at the same time on different threads are not lost.
        /// </summary>
        private LogGeneratedEventHandler _LogGenerated;

        public abstract void WriteLog(LogEntry logEntry);

        protected LoggerBase(string defaultFacility = "GarmeVan")
        {
            _defaultFacility = defaultFacility ?? "GarmeVan";
            _context = new LogContext(this, _defaultFacility, LogLevel.Info, LogType.GarmeVanGeneric);
        }

        #region Context

        public ILogContext Context
        {
            get => _context;
        }

        #endregion

        #region LogGenerated

        public event LogGeneratedEventHandler LogGenerated
        {
            add
            {
                // Compare-and-swap loop: build the combined list from a snapshot and publish it
                // only if the field still holds that snapshot; otherwise CompareExchange returns
                // the newer value and the loop retries from it.
                LogGeneratedEventHandler handler = _LogGenerated;
                LogGeneratedEventHandler comparand;
                do
                {
                    comparand = handler;
                    LogGeneratedEventHandler newLogGenerated = (LogGeneratedEventHandler)Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _LogGenerated, newLogGenerated, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }

            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not
                // subscribed yields the same list, so the loop ends after one pass.
                LogGeneratedEventHandler handler = _LogGenerated;
                LogGeneratedEventHandler comparand;
                do
                {
                    comparand = handler;
                    LogGeneratedEventHandler newLogGenerated = (LogGeneratedEventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _LogGenerated, newLogGenerated, comparand);
                }
                while (!ReferenceEquals(handler, comparand));
            }
        }

        #endregion

        #region Public interface methods

        public void Log(
            LogLevel logLevel,
            string text,
            string facility,
            LogType logType,
            IDictionary<string, string> parameters = null,
            DateTime? dateTimeUTC = null)
        {
            // Only the facility gets a fallback here; text, parameters and the optional UTC time
            // reach LogEntry.Create exactly as given.
            WriteLog(LogEntry.Create(logLevel, text, facility ?? _defaultFacility, logType, parameters, dateTimeUTC));
        }

        public void Verbose(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.Verbose(text, facility ?? _defaultFacility, logType, parameters));
        }

        public void Debug(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.Debug(text, facility ?? _defaultFacility, logType, parameters));
        }

        public void Info(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.Info(text, facility ?? _defaultFacility, logType, parameters));
        }

        public void Warn(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.Warn(text, facility ?? _defaultFacility, logType, parameters));
        }

        public void Error(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.Error(text, facility ?? _defaultFacility, logType, parameters));
        }

        public void ShouldNotHappen(string text, string facility, LogType logType, IDictionary<string, string> parameters = null)
        {
            WriteLog(LogEntry.ShouldNotHappen(text, facility ?? _defaultFacility, logType, parameters));
        }

        #endregion

        /// <summary>
        /// The delegate is read into a local once, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a null invocation; handlers run synchronously and
        /// an exception from one reaches the caller.
        /// </summary>
        protected void FireLogGenerated(LogEntry logEntry)
        {
            var evt = _LogGenerated;

            if (evt != null)
                evt.Invoke(logEntry);
        }

        /// <summary>
        /// Writes the corrected values back into the caller's entry: a null facility becomes the
        /// default facility and null text becomes an empty string, while every other field is left
        /// untouched.
        /// </summary>
        protected void FixLogEntry(ref LogEntry logEntry)
        {
            string logFacility = logEntry.Facility ?? _defaultFacility ?? "GarmeVan";
            string logText = logEntry.Text ?? string.Empty;

            logEntry.Facility = logFacility;
            logEntry.Text = logText;
        }
    }
}
