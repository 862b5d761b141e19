namespace GarmeVan.Common.Contracts.Logger
{
    /// <summary>
    /// Defines "facility" mapping into log entity fields.
    /// </summary>
    public static class LogFacilities
    {
        public const string Startup = "GarmeVan.Startup";

        public const string SystemPatcher = "GarmeVan.SystemPatcher";

        public const string Service = "GarmeVan.Service";

        public const string ContentService = "GarmeVan.ContentService";

        public const string Shell = "GarmeVan.Shell";

        public const string GarmeVan = "GarmeVan";
        /// <summary>The main process's facility (004 reports its start, idle and exit to the remote server).</summary>
        public const string GarmeVanMain = GarmeVan;

        public const string Html = "GarmeVan.Html";

        public const string Plugin = "GarmeVan.Plugin";

        public const string RemoteControl = "GarmeVan.RemoteControl";

        public const string Rpc = "GarmeVan.Rpc";

        public const string ContentPlaylog = "Content Playlog";

        public const string ProjectPlayer = "Project Player";

        /// <summary>
        /// "Default" if no facility is given
        /// </summary>
        public const string Unknown = "Unknown";

        public const string Maintenance = "Maintenance";

        public const string ScreenReader = "GarmeVan.ScreenReader";

        /// <summary>
        /// List contains any LogFacilities which should not be sent somewhere out of PC
        /// </summary>
        public static readonly string[] FacilitiesProhibitedFromSiteRemoteTransfer = new string[]
        {
            Contracts.Logger.LogFacilities.ScreenReader, // contains text of page dump
            Contracts.Logger.LogFacilities.Html, // contains text
            Contracts.Logger.LogFacilities.ContentPlaylog, // contains text
            Contracts.Logger.LogFacilities.RemoteControl, // contains text from 'read and clear logs' command
            Contracts.Logger.LogFacilities.Maintenance // contains text of password for admin mode login
        };

        public static readonly string[] FacilitiesProhibitedFromLogLevelFiltering = FacilitiesProhibitedFromSiteRemoteTransfer;
    }
}
