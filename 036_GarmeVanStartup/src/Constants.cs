namespace GarmeVan.Startup
{
    internal static class Constants
    {
        /// <summary>Name of this program's icon (<c>GetIconFileName</c> of its dialogs).</summary>
        public const string ResourceDictionaryGroupName = "GarmeVan.Startup";
    }

    internal static class SettingsFileNames
    {
        /// <summary>The client settings file (<see cref="Modules.Contracts.Environment.IEnvironment"/> template): the
        /// content service's ClientSettings.json beside the installed programs.</summary>
        public const string ClientSettings = "%GarmeVanPath%ClientSettings.json";
    }

    internal static class DataResources
    {
        public static string EmergencyKeyboardDriverKeyComboViewModel_Error_Duplicates => "The same key combination is used twice.";
    }
}
