namespace Dralevio.Longinus.Common
{
    /// <summary>
    /// Contains miscellaneous Android-related information and functions.
    /// </summary>
    public class GarmeVanAndroidTools
    {
        /// <summary>
        /// The application's name, which is "GarmeVan".<br/>
        /// Used e.g. to register file sets in <see cref="SiteRemoteConfig"/>, by remote commands and for the header of each message box.
        /// </summary>
        public const string ApplicationName = "GarmeVan";

        /// <summary>
        /// JSON RPC method name for setting configuration-files. Send to SiteRemoteClient on the Android-device to set up the initial configuration.
        /// </summary>
        public const string ConfigSetMethodName = "GarmeVan.SetConfig";

        /// <summary>
        /// Sub-directory in GarmeVan directory, where product-related configurations can be stored. (Android).
        /// </summary>
        public const string DefConfigDirectory = "Config";

        /// <summary>
        /// The default name of the main configuration file (Android).
        /// </summary>
        public const string DefConfigFileName = "GarmeVan." + DefConfigFileExtension;

        /// <summary>
        /// The config file extension (Android).
        /// </summary>
        public const string DefConfigFileExtension = "skacfg";
    }
}
