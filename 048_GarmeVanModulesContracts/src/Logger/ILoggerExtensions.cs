namespace GarmeVan.Modules.Contracts.Logger
{
    public static class ILoggerExtensions
    {
        public static void WriteDebug(this ILogger logger, string message)
        {
            logger.Debug(message);
        }
    }
}
