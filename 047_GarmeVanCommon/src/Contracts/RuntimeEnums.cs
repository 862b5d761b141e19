namespace GarmeVan.Common.Contracts
{
    // Members as the callers of IRuntime, IShell and ExitSettings name them (004, 006, 008, 039).
    /// <summary>
    /// What an exit ends, as bits: 008 tests Runtime, Shell, ExitShellOnly and Windows; targets that log off
    /// hold bits 7, targets that shut Windows down hold bits 11.
    /// </summary>
    [System.Flags]
    public enum ExitTarget
    {
        None = 0,
        Unknown = None,
        Runtime = 1,
        Shell = 2,
        ExitShellOnly = 4,
        Windows = 8,
        ServiceRuntime = 16,
        GarmeVan = Runtime | Shell,
        GarmeVanClient = GarmeVan,
        Local = GarmeVan,
        Schedule = GarmeVan,
        GarmeVanAndGarmeVanServiceRuntime = GarmeVan | ServiceRuntime,
        Desktop = Runtime | Shell | ExitShellOnly,
        User = Desktop,
        Computer = Runtime | Shell | Windows,
        MachineReboot = Computer,
        ServicesWithWindowsRestart = Computer | ServiceRuntime,
        All = Runtime | Shell | ExitShellOnly | Windows | ServiceRuntime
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
