/*
 * Holds one log entry (UTC time, time-zone offset in minutes, numeric type, level, facility, text
 * and an optional name/value parameter map) and renders it as one text line. The stored offset is
 * the only source of LocalTime, which is rebuilt from UtcTime on each read, so a message keeps the
 * local time of the place where it was created. The static MessageToString and the instance
 * ToString(format, provider) pass the same eight arguments in the same order. Either format
 * constant therefore works with both, and a null format falls back to the UTC layout.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace Dralevio.Common.LogMessages
{
    [Serializable]
    public sealed class k_LogMessage : ILogMessage, IEquatable<ILogMessage>, IFormattable
    {
        #region Constants

        /// <summary>
        /// Argument slots are 0 level as int, 1 type, 2 UTC time, 3 local time, 4 offset hours, 5
        /// offset minutes, 6 facility and 7 text. The offset prints as a signed two-digit hour
        /// followed by an unsigned two-digit minute, so 330 minutes gives +0530 and 0 gives 0000.
        /// </summary>
        public const string ms_FormatLongUtcTime = "{0:D2} {1:D4} {2:yyyy-MM-dd HH:mm:ss} {4:+00;-00;00}{5:00;00;00} [{6}] {7}";
        /// <summary>
        /// Same layout as the UTC constant, but it prints slot 3, the local time, in place of the
        /// UTC time.
        /// </summary>
        public const string ms_FormatLongLocalTime = "{0:D2} {1:D4} {3:yyyy-MM-dd HH:mm:ss} {4:+00;-00;00}{5:00;00;00} [{6}] {7}";

        #endregion

        #region Class Members (Methods)

        public static string MessageToString(ILogMessage ak_LogMessage, string as_Format, IFormatProvider ak_FormatProvider)
        {
            if (as_Format == null)
                as_Format = ms_FormatLongUtcTime;

            // The offset in whole minutes is taken from the interface's two times rather than from
            // TZOffsetMinutes, so any ILogMessage implementation can be formatted.
            Int64 liTZOffset = (ak_LogMessage.LocalTime - ak_LogMessage.UtcTime).Ticks / TimeSpan.TicksPerMinute;
            // Integer division truncates toward zero, so hours and minutes share the sign. For
            // example, -90 minutes gives hours -1 and minutes -30, printed as -0130 because the
            // minute format drops the minus sign.
            Int32 liTZOffsetInHours = (Int32)liTZOffset / 60;
            Int32 liTZOffsetInMinutes = (Int32)liTZOffset - liTZOffsetInHours * 60;

            return String.Format(
                ak_FormatProvider,
                as_Format,
                (Int32)ak_LogMessage.Level,
                ak_LogMessage.Type,
                ak_LogMessage.UtcTime,
                ak_LogMessage.LocalTime,
                liTZOffsetInHours,
                liTZOffsetInMinutes,
                ak_LogMessage.Facility,
                ak_LogMessage.Text);
        }

        public static string MessageToString(ILogMessage ak_LogMessage)
        {
            return MessageToString(ak_LogMessage, null, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Class Members (Methods)

        /// <summary>
        /// Create a new instance of the k_LogMessage class.
        /// </summary>
        public k_LogMessage()
        { }

        /// <summary>
        /// Create a new instance of the k_LogMessage class.
        /// </summary>
        public k_LogMessage(DateTime utcTime, Int16 type, e_LogLevel level, string facility, string text, IDictionary<String, String> parameters)
            : this(utcTime, utcTime.ToLocalTime(), type, level, facility, text, parameters)
        { }

        /// <summary>
        /// Create a new instance of the k_LogMessage class.
        /// </summary>
        public k_LogMessage(DateTime utcTime, DateTime localTime, Int16 type, e_LogLevel level, string facility, string text, IDictionary<String, String> parameters)
        {
            UtcTime = utcTime;
            // Only the difference between the two times is kept, and LocalTime is recomputed from
            // it.
            TZOffsetMinutes = (Int16)(localTime - UtcTime).TotalMinutes;
            Type = type;
            Level = level;
            Facility = facility;
            Text = text;
            Parameters = parameters;
        }

        #endregion

        #region ILogMessage members

        public DateTime UtcTime { get; private set; }

        /// <summary>
        /// Rebuilt on each read by adding the stored minutes, as ticks, to UtcTime, and the Kind is
        /// always Local. For example, 12:00 UTC with an offset of 120 gives 14:00.
        /// </summary>
        public DateTime LocalTime { get { return new DateTime(UtcTime.Ticks + TZOffsetMinutes * TimeSpan.TicksPerMinute, DateTimeKind.Local); } }

        public Int32 TZOffsetMinutes { get; private set; }

        public Int16 Type { get; private set; }

        public e_LogLevel Level { get; private set; }

        public String Facility { get; private set; }

        public String Text { get; private set; }

        public IDictionary<String, String> Parameters { get; private set; }

        #endregion

        #region IEquatable<IMessage> Members

        /// <summary>
        /// Accepts any ILogMessage implementation, not only this class; any other object and null
        /// compare unequal.
        /// </summary>
        public override bool Equals(Object ak_Object)
        {
            ILogMessage lk_Other = ak_Object as ILogMessage;
            if (lk_Other == null)
                return false;

            return Equals(lk_Other);
        }

        public override int GetHashCode()
        {
            // Combines the scalar fields with staggered shifts. Parameters and LocalTime are left
            // out, so messages that are equal under Equals still get the same hash.
            return Type
                ^ ((Int16)Level << 4)
                ^ (UtcTime.GetHashCode() << 8)
                ^ (Facility != null ? Facility.GetHashCode() << 12 : 0)
                ^ (Text != null ? Text.GetHashCode() << 16 : 0);
        }

        /// <summary>
        /// LocalTime is compared as well, so two messages at the same UTC instant but with
        /// different offsets are unequal. Parameter maps are compared through
        /// IDictionaryExt.EqualsTo.
        /// </summary>
        public bool Equals(ILogMessage ak_Other)
        {
            return ak_Other.Type == Type
                && ak_Other.Level == Level
                && ak_Other.UtcTime == UtcTime
                && ak_Other.LocalTime == LocalTime
                && ak_Other.Facility == Facility
                && ak_Other.Text == Text
                && IDictionaryExt<String, String>.EqualsTo(ak_Other.Parameters, Parameters);
        }

        #endregion

        #region IFormattable members

        public String ToString(String as_Format, IFormatProvider ak_FormatProvider)
        {
            if (as_Format == null)
                as_Format = ms_FormatLongUtcTime;

            // Hours and minutes are split as in MessageToString, but here they come from the
            // stored TZOffsetMinutes.
            Int32 liTZOffsetInHours = TZOffsetMinutes / 60;
            Int32 liTZOffsetInMinutes = TZOffsetMinutes - liTZOffsetInHours * 60;

            return String.Format(
                ak_FormatProvider,
                as_Format,
                (Int32)Level,
                Type,
                UtcTime,
                LocalTime,
                liTZOffsetInHours,
                liTZOffsetInMinutes,
                Facility,
                Text);
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// Creates the map on first use. When a map was passed to the constructor, names are added
        /// to that same dictionary object, and with the Dictionary created here a repeated name
        /// makes Add throw ArgumentException.
        /// </summary>
        public void AddParameter(string as_Name, string as_Value)
        {
            if (as_Name == null)
                throw new ArgumentNullException("as_Name");

            if (as_Name == String.Empty)
                throw new ArgumentException("as_Name is empty");

            if (Parameters == null)
                Parameters = new Dictionary<String, String>();

            Parameters.Add(as_Name, as_Value);
        }

        public override String ToString()
        {
            // Uses the UTC layout with the invariant culture, giving the same output as
            // MessageToString(message).
            return ToString(null, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
