/*
 * Controls which shell is running, Explorer or a custom shell window, through a state machine, and
 * toggles suppression of Windows UI. It also guards a registry-backed profile flag. Custom shell
 * windows are created on demand by a factory handed to the state machine; they run on the shared
 * window dispatcher registered under ShellAppController's dispatcher name. Both the state
 * machine's logs and each window's logs go to the injected logger. Dispose releases the UI
 * suppressor and this controller's dispatcher handle.
 */
using System;
using System.Threading.Tasks;
using Vanara.PInvoke;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.Shell;
using GarmeVan.Common.Shell.CustomShell;

namespace GarmeVan.Common.Module
{
    public class ExplorerController : IExplorerController, IDisposable
    {
        private readonly ShellControllerStateMachine _shellControllerStateMachine;
        private readonly WindowsUiSuppressor         _windowsUiSuppressor = new WindowsUiSuppressor();
        private readonly ILogger                     _logger;
        private readonly SharedWindowDispatcher _windowManagerThread;
        private readonly object                 _accessZAuth = new object();


        public ExplorerController(ILogger logger)
        {
            _logger               = logger;
            _windowManagerThread  = SharedDispatchers.GetSharedWindowDispatcher(ShellAppController.SharedWindowDispatcherName, "ExplorerController");
            // The state machine receives a factory rather than a window, so it creates custom
            // shell windows itself whenever it needs one.
            _shellControllerStateMachine = new ShellControllerStateMachine(GetCustomShellWindow);
            _shellControllerStateMachine.LogGenerated += OnLogGenerated;
        }

        private CustomShellWindow GetCustomShellWindow()
        {
            var result = new CustomShellWindow("GarmeVanShellWindow", _windowManagerThread);
            result.LogGenerated += OnLogGenerated;
            return result;
        }

        private void OnLogGenerated(LogEntry entry)
        {
            _logger.SafeWriteLog(entry);
        }

        public HWND ShellWindowHandle => _shellControllerStateMachine.ShellWindowHandle;

        public bool SuppressWindowsUi
        {
            get { return _windowsUiSuppressor.Enabled; }
            set { _windowsUiSuppressor.Enabled = value; }
        }


        public bool SuppressWindowsExplorerWindows
        {
            get { return _windowsUiSuppressor.SuppressWindowsExplorerWindows; }
            set { _windowsUiSuppressor.SuppressWindowsExplorerWindows = value; }
        }
        public Task RestartExplorerShell(Action actionWhenStateIsReached = null)
        {
            _logger.SafeVerbose("Requested start of explorer shell.", UsageTag.ExplorerController, LogType.GarmeVanGeneric);
            // The lambda wrapper means the state machine always gets a non-null callback, even
            // when the caller passes none.
            return _shellControllerStateMachine.RestartExplorerShell(() => actionWhenStateIsReached?.Invoke());
        }

        public Task StartExplorerShell(Action actionWhenStateIsReached = null)
        {
            _logger.SafeVerbose("Requested start of explorer shell.", UsageTag.ExplorerController, LogType.GarmeVanGeneric);
            return _shellControllerStateMachine.StartExplorerShell(() =>
            {
                // Shell monitoring starts inside the callback handed to the state machine, ahead
                // of the caller's own action.
                _windowsUiSuppressor.StartShellMonitoring();
                actionWhenStateIsReached?.Invoke();
            });
        }

        public Task StartCustomShell(Action actionWhenStateIsReached = null)
        {
            _logger.SafeVerbose("Requested start of GarmeVan shell.", UsageTag.ExplorerController, LogType.GarmeVanGeneric);
            // The caller's action is passed through unchanged and may be null.
            return _shellControllerStateMachine.StartCustomShell(actionWhenStateIsReached);
        }

        public bool HasInitializedProfile
        {
            get
            {
                // The lock belongs to this instance, so it orders registry access only among
                // callers of this controller.
                lock (_accessZAuth)
                {
                    return RegistryAccess.HasInitializedUserProfile;
                }
            }
            set
            {
                lock (_accessZAuth)
                {
                    RegistryAccess.HasInitializedUserProfile = value;
                }
            }
        }

        public void Dispose()
        {
            // Disposes the suppressor first, then releases this controller's handle on the shared
            // dispatcher.
            _windowsUiSuppressor.Dispose();
            _windowManagerThread.Dispose();
        }
    }
}
