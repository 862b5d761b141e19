/*
 * Starts the kiosk by loading sibling assemblies, starting system-event watching and the remote
 * raw-input executer, and routing raw input to it. It then refuses a second instance, prepares
 * services and starts the host, and exit tears these down.
 */
using System;
using System.Windows;
using GarmeVan.Common;
using GarmeVan.Common.Module;
using GarmeVan.Common.RawInput;
using GarmeVan.Executer;

namespace GarmeVan.Startup
{
    /// <summary>
    ///     Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App
    {
        private KioskServiceHost _controller;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            AssemblyHelper.LoadAssembliesFromSameFolder(null, Array.Empty<string>());
            SystemEventsWatcher.Start();
            RemoteRawInputHandlerExecuter.Instance.Start();
            // The lambda reads the handler on each call, so later changes on the executer are
            // seen.
            RawInputHandler.Instance.GetRemoteRawInputHandler =
                () => RemoteRawInputHandlerExecuter.Instance.RemoteRawInputHandler;

            // Created before the instance checks, so the field is set even when startup aborts
            // below.
            _controller = new KioskServiceHost();
            if (!SingleApplicationController.SelfIsFirstInstance() ||
                !SingleApplicationController.OtherProcessNotStarted("PROCESS_NAME_PLACEHOLDER"))
            {
                MessageBox.Show("ALREADY_RUNNING_MESSAGE_PLACEHOLDER");
                Current.Shutdown();
                return;
            }

            // On false, startup stops without starting the host.
            if (!_controller.PrepareServices())
            {
                MessageBox.Show("PREPARE_SERVICES_FAILED_MESSAGE_PLACEHOLDER");
                Current.Shutdown();
                return;
            }

            _controller.Start();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // The host is stopped before disposal, and the executer and watcher shut down in
            // reverse of their startup order.
            _controller.Stop();
            _controller.Dispose();
            RemoteRawInputHandlerExecuter.Instance.Exit();
            SystemEventsWatcher.Stop();
        }
    }
}
