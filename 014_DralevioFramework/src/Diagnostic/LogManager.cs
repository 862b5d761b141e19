/*
 * Creates ILogger instances, either named after the calling class via NLogHelper or with an
 * explicit name.
 */
namespace Dralevio.Framework.Diagnostic
{
    public class LogManager
    {
        public static ILogger GetCurrentClassLogger()
        {
            return NLogHelper.GetCurrentClassLogger(3);
        }

        public static ILogger GetLogger(string loggerName)
        {
            return new NLogLogger(loggerName);
        }
    }
}
