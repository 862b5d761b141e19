using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace GarmeVan.Common.Contracts.Logger
{
	/// <summary>
	/// This is base type for all logging, used in ILogger class. User simply create new instance of LogEntry
	/// </summary>
	public struct LogEntry
	{
		#region Public members

		/// <summary>
		/// Date and time, log has created in UTC terms
		/// </summary>		
		public DateTime TimeUTC;

		/// <summary>
		/// Log level, e.g. Info, Debug
		/// </summary>
		public LogLevel Level;

		/// <summary>
		/// Category of entry, e.g. which part of the work should be attached to
		/// </summary>
		public LogType Type;

		/// <summary>
		/// A short tag that defines in which kind of logging component this log was created.
		/// <para>You can use <see cref="LogFacilities"/> to get existing values. If no facility provided the value <see cref="LogFacilities.Unknown"/> will be set.</para>
		/// </summary>
		public string Facility;
		
		/// <summary>
		/// Text of entry - human readable description of event/state/etc.
		/// </summary>
		public string Text;

		/// <summary>
		/// Dictionary of some parameters to log. Keys and values should be strings.
		/// </summary>
		public IDictionary<string,string> Parameters;

		#endregion [Public members]

        public bool IsValid()
        {
            return (Text != null) && (Facility != null);
        }

        public override string ToString()
		{
			return string.Format("[{0} at {1}; {2}] {3}", Level, TimeUTC.ToLocalTime(), Facility, Text);
		}


        #region Static factory methods

		/// <summary>
		/// Creates new log entry
		/// </summary>
		/// <param name="logLevel">A level of logging entry</param>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Create(LogLevel logLevel, string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
				Type = logType,
				Level = logLevel,
				Text = text,
				Parameters = parameters
			};
		}

		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.Debug"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Debug(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
				Type = logType,
				Level = LogLevel.Debug,
				Text = text,
				Parameters = parameters
			};
		}
		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.Warning"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Warn(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
                Type = logType,
				Level = LogLevel.Warning,
				Text = text,
				Parameters = parameters
			};
		}

		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.Error"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Error(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
                Type = logType,
				Level = LogLevel.Error,
				Text = text,
				Parameters = parameters
			};
		}

		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.ShouldNotHappen"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry ShouldNotHappen(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
                Type = logType,
				Level = LogLevel.ShouldNotHappen,
				Text = text,
				Parameters = parameters
			};
		}

		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.Verbose"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Verbose(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
                Type = logType,
				Level = LogLevel.Verbose,
				Text = text,
				Parameters = parameters
			};
		}

		/// <summary>
		/// Creates new log entry with LogLevel is set to <see cref="LogLevel.Info"/>
		/// </summary>
		/// <param name="text">The text of log entry</param>
		/// <param name="logType">A type of log</param>
		/// <param name="parameters">Parameters of entry</param>
		/// <param name="dateTimeUTC">Date in UTC terms</param>
		/// <param name="facility">The facility value, use <see cref="LogFacilities"/> constants</param>
		public static LogEntry Info(string text, string facility, LogType logType = LogType.GarmeVanGeneric, IDictionary<string, string> parameters = null, DateTime? dateTimeUTC = null)
		{
			return new LogEntry()
			{
				TimeUTC = dateTimeUTC ?? DateTime.UtcNow,
                Facility = facility ?? LogFacilities.Unknown,//default facility if no LogFacilities attribute defined
                Type = logType,
				Level = LogLevel.Info,
				Text = text,
				Parameters = parameters
			};
		}

		#endregion [Static factory methods]
	}
}
