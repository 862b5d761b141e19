using System;
using System.Collections.Generic;

namespace Dralevio.Common.LogMessages
{
    /// <summary>
    /// Levels ordered by severity, least severe first. Trace, Debug, Notification, Warning, Error and Fatal have the
    /// numbers of the kiosk's levels (Noise 0, Debug 10 ... FatalError 50), which 027 casts onto this enum.
    /// </summary>
    public enum e_LogLevel
    {
        Trace = 0,
        Debug = 10,
        Info = 15,
        Notification = 20,
        Warn = 25,
        Warning = 30,
        Error = 40,
        Critical = 45,
        Fatal = 50,
        Disable = 60
    }

    public delegate void LogMessageHandler(ILogMessage ak_Message);

    /// <summary>One message of a message log.</summary>
    public interface ILogMessage
    {
        DateTime UtcTime { get; }
        DateTime LocalTime { get; }
        int TZOffsetMinutes { get; }
        short Type { get; }
        e_LogLevel Level { get; }
        string Facility { get; }
        string Text { get; }
        IDictionary<string, string> Parameters { get; }
    }

    /// <summary>Writes messages and keeps the last ones.</summary>
    public interface IMessageLog
    {
        void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
        void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
        void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
        void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
        void Notification(string as_Text);
        void Warning(string as_Text);
        void Error(string as_Text);
        event LogMessageHandler MessageWritten;
        string DefaultFacility { get; }
        IEnumerable<ILogMessage> LastMessages { get; }
    }
}
