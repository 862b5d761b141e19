namespace Dralevio.Longinus.Client.Common
{
    /// <summary>Names of the event-log properties of the client's log messages, and the Windows log channels read.</summary>
    public static class Constants
    {
        public const string PROPERTY_EVENTLOG_CATEGORY = "EventLog.Category";
        public const string PROPERTY_EVENTLOG_CATEGORY_NR = "EventLog.CategoryNumber";
        public const string PROPERTY_EVENTLOG_INDEX = "EventLog.Index";
        public const string PROPERTY_EVENTLOG_INSTANCE_ID = "EventLog.InstanceId";
        public const string PROPERTY_EVENTLOG_USER_NAME = "EventLog.UserName";
        public const string PROPERTY_EVENTLOG_SOURCE = "EventLog.Source";
        public const string PROPERTY_EVENTLOG_OFFSET = "EventLog.UtcOffset";
        public const string PROPERTY_EVENTLOG_DATE = "EventLog.Date";
        public const string EVENTLOG_NAME_SYSTEM = "System";
        public const string EVENTLOG_NAME_APPLICATION = "Application";
    }

    /// <summary>Facility prefixes of the client's log messages.</summary>
    public static class Tags
    {
        public const string OS = "OS.";
    }
}
