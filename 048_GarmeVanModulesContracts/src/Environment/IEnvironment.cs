using System;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.Environment;

namespace GarmeVan.Modules.Contracts.Environment
{
    [RPC("garmeVan.environment")]
    public interface IEnvironment
    {
        [RPC]
        JToken GetVariable(string variable, string parameters = null, ExpandOptions expandOptions = null);

        [RPC]
        JToken GetWellKnownVariable(WellKnownEnvironmentVariables variable, string parameters = null, ExpandOptions expandOptions = null);

        [RPC]
        string Expand(string text, ExpandOptions expandOptions = null);

        void RegisterVariableHandler(IEnvironmentVariableHandler handler);
    }

    public interface IEnvironmentVariableHandler
    {
        bool TryHandle(string variable, string parameters, ExpandOptions expandOptions, out EnvironmentVariableHandlerResult result);
    }

    public enum WellKnownEnvironmentVariables
    {
        GarmeVanPath, // Absolute path to the GarmeVan installation directory
        GarmeVanAssetsPath, // Absolute path to the assets directory of the configured GarmeVan skin
        GarmeVanConfigPath, // Absolute path to the configuration file currently in use
        GarmeVanAppData, // Absolute path to the GarmeVan data directory (in ProgramData)
        GarmeVanPublicUser, // Absolute path to the shared user data of the GarmeVan Windows user account
        GarmeVanCachePath, // Absolute path to the cache directory

        GarmeVanDumpPath, // Absolute path to the UE dump directory

        ComputerName, // Name of the computer

        BuildDateTime, // Time the current GarmeVan version was built as XML Schema dateTime value
        BuildNumber, // Build number of the currently running GarmeVan version
        MajorVersion, // Major version of the currently running GarmeVan version
        MinorVersion, // Minor version of the currently running GarmeVan version
        Version, // Version string of the currently running GarmeVan version (e.g. 11.48.134.0)
        VersionNoRevision, // Version string of the currently running GarmeVan version (e.g. 11.48.134)
        VersionMajorMinor, // Version string of the currently running GarmeVan version (e.g. 11.48)

        UserProfileDirectory, // Absolute path to the application data folder of the GarmeVan user account
        TempPath, // Absolute path to the temporary directory of the GarmeVan user account

        OsBuildVersion, // The Windows Build Version
        OsMajorVersion, // The major Windows version
        OsMinorVersion, // The minor Windows version

        OsVersion, // The Windows version number
   
        DefaultUserAgent, // Default User Agent string (for the default WebView) 
        DefaultEdgeUserAgent, // Default EdgeWebView User Agent string
        ChromiumVersion, // Version of the installed Chromium / WebView2 runtime
        EdgeVersion, // Version of the messing edge runtime (if Edge is used, but Chromium was not yet loaded successfully)

        WindowsPath, // Absolute path to the Windows directory (Usually "%SystemRoot%")
        System32Path, // Absolute path to the Windows System32 directory (Usually "%SystemRoot%\System32")

        HasBuiltInUnifiedObjectModel,

        // Names the environment handlers and their callers use.
        ActiveSessionStore,
        AppData,
        ApplicationDataDir,
        ApplicationDirectory,
        BrowserComponentsVersion,
        BrowserVersion,
        BuildDate,
        BuildMajor,
        BuildMinor,
        BuildVersion,
        BuildVersionShort,
        BuildVersionShorter,
        CryptoKeyMD5,
        DataFolder,
        DefaultElectronUserAgent,
        DependenciesVersion,
        Desktop,
        GarmeVanCacheEmulated,
        GarmeVanResourcesFolder,
        InstallationDirectory,
        IsWindowsKiosk,
        KIOSK_VERSION,
        KeyLocalUserData,
        LicenseName,
        Logdir,
        OsBuildFix,
        OsBuildMinor,
        OsBuildNumber,
        ProgramData,
        RemoteCompany,
        RemoteProduct,
        RemoteSerial,
        RemoteVersion,
        SystemDir,
        Temp,
        TempDir,
        UserData,
        UserDownloads,
        UserFolder,
        UserProfile,
        WindowsDir,
        garmeVanFolder,
    }
}
