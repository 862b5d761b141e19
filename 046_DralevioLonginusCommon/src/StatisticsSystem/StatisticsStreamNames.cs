namespace Dralevio.Longinus.Common.StatisticsSystem
{
    /// <summary>
    /// This class describes our internal statistics streams with compile time save names - just one reference away.
    /// </summary>
    public static class StatisticsStreamNames
    {
        /// <summary>
        /// How long has the system been running, in seconds.
        /// </summary>
        public const string SystemRunning = "System" + Running;

        /// <summary>
        /// Average value over the last hour, of how many seconds the system has been running. This is "0" during the first hour on the client and adjusted to a full hour on the server.
        /// </summary>
        public const string SystemRunningPerHour = SystemRunning + PerHour;


        private const string AppPrefix = "Application.";

        /// <summary>
        /// "Per Hour" as part of the names of internally recorded statistics streams: foo.Running.<b><u>PerHour</u></b>
        /// </summary>
        private const string PerHour = ".PerHour";

        /// <summary>
        /// "Running" as part of the names of internally recorded statistics streams: foo.<b><u>Running</u></b>.PerHour
        /// </summary>
        private const string Running = ".Running";

        private const string RunningPerHour = Running + PerHour;

        /// <summary>
        /// "Usage": How long have [things] had focus?
        /// </summary>
        private const string Usage = ".Usage";
        private const string UsagePerHour = Usage + PerHour;

        private const string Sessions = ".Sessions";

        private const string Crashes = ".Crashes";

        private const string Navigations = ".Navigations";

        /// <summary>
        /// How long the app has been running (with or without focus), in seconds.
        /// </summary>
        public static string GetAppRunning(string appName) => AppPrefix + appName + Running;

        /// <summary>
        /// Average value over the last hour, of how many seconds the app has been running (with or without focus). This is "0" during the first hour on the client and adjusted to a full hour on the server.
        /// </summary>
        public static string GetAppRunningPerHour(string appName) => AppPrefix + appName + RunningPerHour;

        /// <summary>
        /// How long the app has been used (, and has focus?), in seconds.
        /// </summary>
        public static string GetAppUsage(string appName) => AppPrefix + appName + Usage;

        /// <summary>
        /// Average value over the last hour, of how many seconds the app has been used (, and has focus?), save in seconds. This is "0" during the first hour on the client and adjusted to a full hour on the server.
        /// </summary>
        public static string GetAppUsagePerHour(string appName) => AppPrefix + appName + UsagePerHour;

        public static string GetAppSessions(string appName) => AppPrefix + appName + Sessions;

        public static string GetAppCrashes(string appName) => AppPrefix + appName + Crashes;

        public static string GetAppNavigations(string appName) => AppPrefix + appName + Navigations;

    }
}
