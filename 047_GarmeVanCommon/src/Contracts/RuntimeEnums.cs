namespace GarmeVan.Common.Contracts
{
    // Members as the callers of IRuntime, IShell and ExitSettings name them (004, 006, 008, 039).
    public enum ExitTarget
    {
        None,
        Unknown,
        Runtime,
        Shell,
        ExitShellOnly,
        GarmeVan,
        GarmeVanClient,
        GarmeVanAndGarmeVanServiceRuntime,
        Desktop,
        User,
        Local,
        Schedule,
        Windows,
        Computer,
        MachineReboot,
        ServicesWithWindowsRestart,
        All
    }

    public enum ExitType
    {
        Unknown,
        Normal,
        Exit,
        Error,
        Restart,
        RestartNow,
        RestartSession,
        AbandonSession,
        Reboot,
        Shutdown
    }

    public enum EmergencyMode
    {
        None,
        Unknown,
        UnknownError,
        GarmeVan,
        ServicesNotAvailable,
        InternalServicesStopped,
        RemoteClientStopped,
        IncorrectConfiguration,
        MajorConfigurationIssue,
        MissingCommandLineParameters,
        ConfigSafeModeD,
        EditInitialization,
        ClearEmergencyFlag,
        KeyboardBlocking,
        LogonWindow,
        NotRecognized,
        SupererMnemon5,
        NotRegistered,
        NotFound,
        Invalid,
        LocalLicenseExpired,
        Offline,
        UnresponsiveModuleInDebugMode
    }

    public enum AssociationVerb
    {
        Open
    }

    public delegate void AssociationRequestEventHandler(AssociationVerb verb, string argument);

    /// <summary>Which configuration file the runtime loaded (006 ConfigLoader, 039).</summary>
    public class ConfigurationDescription
    {
        public System.Guid Version { get; set; }

        public string FileName { get; set; }
    }
}
