namespace GarmeVan.Common.Security
{
    /// <summary>Where the default system security settings lie, relative to the working directory.</summary>
    internal static class SystemConfig
    {
        public const string ConfigFolderName = "config";
        public const string SystemSecuritySettingsFilename = "systemSecuritySettings.json";
    }
}
