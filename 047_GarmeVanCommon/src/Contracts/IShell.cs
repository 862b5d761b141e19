/*
 * Defines the shell start modes, the parameterless delegates used by the runtime's lifecycle and
 * cache-clear events, and the shell contract exposed under "garmeVan.core.shell". Through the
 * shell contract, service start, a coming exit and emergency mode changes are reported, and the
 * shell window handles are read.
 */
using JsonRPC;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Common.Contracts
{
    public enum ShellStartMode
    {
        Shell,
        Service,
        User,
        Restart,
        OnlyAfterGpoStartMenu,
        ShellAtSystemStartup,
        ForceShellAtSystemStartup
    }

    public delegate void GarmeVanExitingEventHandler();
    public delegate void GarmeVanBeforeExitEventHandler();
    public delegate void GarmeVanStartedEventHandler();
    /// <summary>
    /// This is the only delegate here with an argument; the others pass nothing, so their handlers
    /// must query state themselves.
    /// </summary>
    public delegate void StartupProgressChangedEventHandler(float newProgress);

    public delegate void GarmeVanCacheClearEventHandler();

    [RPC("garmeVan.core.shell")]
    public interface IShell
    {
        [RPC(IgnoreDuplex = true)]
        void ReportGarmeVanServiceStarted();

        [RPC]
        void ReportRuntimeWillExit(ExitSettings options);

        [RPC]
        IntPtr ShellWindowHandle { get; }

        [RPC]
        IntPtr ShellNextWindowHandle { get; }

        [RPC]
        Task SetUwpSupportNeeded(bool state);

        [RPC]
        void ReportRuntimeWillChangeEmergencyMode(EmergencyMode value);

        /// <summary>
        /// Same name and type as IRuntime.IsFirstRuntimeStart.
        /// </summary>
        [RPC]
        bool IsFirstRuntimeStart { get; }
    }
}
