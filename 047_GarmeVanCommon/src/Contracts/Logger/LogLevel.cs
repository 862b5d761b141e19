/*
 * Log severities on a numeric scale where a higher value means more severe, plus alias names for
 * the same values.
 */
namespace GarmeVan.Common.Contracts.Logger
{
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 10,
        Info = 20,
        Warning = 30,
        Error = 40,
        ShouldNotHappen = 50,

        // Names other parts use for the same levels (004, 006, 008, 039).
        Trace = Verbose,
        /// <summary>
        /// Aliases share values, so formatting 20 as text may yield either Info or Information.
        /// </summary>
        Information = Info,
        Warn = Warning,
        Critical = ShouldNotHappen,
        Fatal = ShouldNotHappen,
        LOG_DEBUG = Debug,
        LOG_INFORMATION = Info,
        /// <summary>
        /// LOG_NOTICE is the only alias-style name with its own value, 25, between Info (20) and
        /// Warning (30).
        /// </summary>
        LOG_NOTICE = 25,
        LOG_WARNING = Warning,
        LOG_ERR = Error
    }
}
