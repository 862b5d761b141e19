namespace GarmeVan.Common
{
    using System.IO;

    using global::NLog;
    using global::NLog.Config;

    public static class NLogConfiguration
    {
        public static void Initialize(string configFilePath = null)
        {
            LogManager.ThrowConfigExceptions = false;
            GlobalDiagnosticsContext.Set("ProgramData", Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "plugins", "logs"));
            LogManager.Configuration = new XmlLoggingConfiguration(configFilePath ?? Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "config", "nlog.config"));
            LogManager.ReconfigExistingLoggers();
        }
    }
}
