using System;
using System.IO;

namespace Dralevio.Longinus.Common
{
    public static class SiteRemoteClientTools
    {
        /// <summary>
        /// Do not change these unless you have total control over the calling context!
        /// </summary>
        public const string FileSyncDefaultDestinationDir = @"$(CommonDocuments)\GarmeVan RemoteClient\Sync";
        public const string FileSyncDefaultDestinationDirAndroid = @"$(GarmeVanData)\SiteRemote\Sync";
        public const string FileSyncDefaultDestinationDirDisplayString = @"(Common Documents)*\GarmeVan RemoteClient\Sync";

        /// <summary>
        /// The application's name, which is "RemoteClient" on Windows-machines (Win 7).<br/>
        /// Used e.g. to register file sets in <see cref="SiteRemoteConfig"/>, by remote commands and for the header of each message box.
        /// </summary>
        public const string ApplicationName = "RemoteClient";

        /// <summary>
        /// JSON RPC method name for setting configuration-files. Send to SiteRemoteClient on Windows to set up the initial configuration.
        /// </summary>
        public const string ConfigSetMethodName = ApplicationName + ".SetConfig";

        /// <summary>
        /// Location of product configuration directory.
        /// </summary>
        public const string DefConfigDirectory = @"$(ProductConfigDirectory)";

        /// <summary>
        /// Name of main config.
        /// </summary>
        public const string MainConfigName = "Default";

        /// <summary>
        /// The default name of the main configuration file (Win 7).
        /// </summary>
        public const string DefMainConfigFileName = ApplicationName + ".config";

        /// <summary>
        /// The full path of the main configuration file (Win 7).
        /// </summary>
        public const string DefMainConfigFullPath = DefConfigDirectory + @"\" + DefMainConfigFileName;

        /// <summary>
        /// Name of local Config
        /// </summary>
        public const string LocalConfigName = "Local";

        /// <summary>
        /// The default name of the local configuration file (Win 7)
        /// </summary>
        public const string DefLocalConfigFileName = ApplicationName + ".local.config";

        /// <summary>
        /// The full path of the local configuration file (Win 7).
        /// </summary>
        public const string DefLocalConfigFullPath = DefConfigDirectory + @"\" + DefLocalConfigFileName;

        /// <summary>
        /// Some references hardcode the name "RemoteClient" for the main config.
        /// </summary>
        public const string AltMainConfigName = "RemoteClient";

        /// <summary>
        /// The Windows service's internal name.
        /// </summary>
        public const string ServiceName = "GarmeVan RemoteClient";

        /// <summary>
        /// The Windows service's name to display in the User Interface.
        /// </summary>
        public const string ServiceDisplayName = "GarmeVan RemoteClient";

        /// <summary>
        /// The Windows service's description as it appears in the User Interface.
        /// </summary>
        public const string ServiceDescription = "Provides status information and control capabilities to a GarmeVan Online server.";

        /// <summary>
        /// The Windows service's dependencies.
        /// </summary>
        public const string ServiceDependedOn = null;

        /// <summary>
        /// The name of the user session monitor application (that is started in parallel to the Windows service).
        /// </summary>
        public const string SessionMonitorAppName = "GarmeVan " + ApplicationName + " SessionMonitor";

        /// <summary>
        /// File name of the user session monitor binary (executable or library, if applicable).
        /// </summary>
        public const string SessionMonitorFileName = "SessionMonitor.exe";

        /// <summary>
        /// Returns the full path of the session monitor application.
        /// </summary>
        /// <returns>Full path of session monitor application.</returns>
        public static string GetSessionMonitorFullPath()
        {
            return Path.Combine(
                AppContext.BaseDirectory,
                "SessionMonitor",
                SessionMonitorFileName);
        }
    }
}
