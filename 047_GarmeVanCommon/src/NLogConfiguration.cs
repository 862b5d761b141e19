namespace GarmeVan.Common
{
    using System.IO;

    using global::NLog;
    using global::NLog.Config;

    public static class NLogConfiguration
    {
        /// <summary>Global diagnostics context property holding the root log folder (set by Initialize).</summary>
        public const string ROOT_LOG_DIRECTORY_PATH_PROPERTY = "ProgramData";

        /// <summary>Folder below the root log folder where older logs are kept.</summary>
        public const string HISTORY_FOLDER_NAME = "history";

        public static void Initialize(string configFilePath = null)
        {
            LogManager.ThrowConfigExceptions = false;
            GlobalDiagnosticsContext.Set(ROOT_LOG_DIRECTORY_PATH_PROPERTY, Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "plugins", "logs"));
            LogManager.Configuration = new XmlLoggingConfiguration(configFilePath ?? Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "config", "nlog.config"));
            LogManager.ReconfigExistingLoggers();
        }
    }
}
