/*
 * WPF application class that sets global input and JSON settings, starts background services and a
 * Module at startup, and tears them down at exit. The constructor turns off focus acquisition in
 * menu mode and focus restore, loads assemblies from its folder, and registers a string-colour
 * converter. Startup starts the system events watcher and the remote raw input executer, points
 * the raw input handler at that executer, and then runs the module. Exit disposes the module and
 * ponger and stops the services. Unhandled dispatcher exceptions are written to the Application
 * event log.
 */
using JsonRPC;
using Microsoft.Win32;
using Newtonsoft.Json;
using GarmeVan.Common;
using GarmeVan.Common.Colors;
using GarmeVan.Common.Module;
using GarmeVan.Common.RawInput;
using GarmeVan.Watchdog;
using GarmeVan.Configuration;
using GarmeVan.Executer;
using GarmeVan.SiteRemote;
using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace GarmeVan.Runtime
{
    public sealed partial class App : Application
    {
        /// <summary>
        /// Created in App_Startup and disposed in module_Exit; null until startup runs.
        /// </summary>
        private Module module;

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            HwndSource.DefaultAcquireHwndFocusInMenuMode = false;
            Keyboard.DefaultRestoreFocusMode = RestoreFocusMode.None;
            AssemblyHelper.LoadAssembliesFromSameFolder();
            // The shared settings and the shared serializer are separate objects, so the converter
            // is added to both.
            JsonSerializerHelper.DefaultSerializerSettings.Converters.Add(new StringColorConverter());
            JsonSerializerHelper.DefaultSerializer.Converters.Add(new StringColorConverter());
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="sender"><see cref="object"/>, the sender.</param>
        /// <param name="e"><see cref="StartupEventArgs"/>, the <see cref="StartupEventArgs"/> instance containing the event data.</param>
        private async void App_Startup(object sender, StartupEventArgs e)
        {
            SystemEventsWatcher.Start();
            RemoteRawInputHandlerExecuter.Instance.Start();
            // A lambda rather than a value, so the current RemoteRawInputHandler is read on each
            // request instead of being fixed at startup.
            RawInputHandler.Instance.GetRemoteRawInputHandler = () => RemoteRawInputHandlerExecuter.Instance.RemoteRawInputHandler;
            this.module = new Module();
            // Because the method is async void, the Startup handler returns at this await while
            // the module keeps running.
            await this.module.Run();
        }

        void module_Exit(object sender, ExitEventArgs e)
        {
            this.module.Dispose();
            Ponger.Current.Dispose();
            RemoteRawInputHandlerExecuter.Instance.Exit();
            SystemEventsWatcher.Stop();
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            using (EventLog log = new EventLog("Application"))
            {
                log.Source = "GarmeVan";
                // Message and stack trace go into a single entry. e.Handled is not set, so WPF's
                // normal handling of the exception continues afterwards.
                log.WriteEntry(e.Exception.Message + " - " + e.Exception.StackTrace, EventLogEntryType.Error);
            }
        }
    }
}
