/*
 * Sets up and tears down the WPF shell process. Startup loads the assemblies next to the
 * executable and lowers the process's shutdown priority. It then starts the system-events watcher
 * and the remote raw-input executer, points the raw-input handler at that executer and corrects
 * the working directory. Only after that does it await shell initialization. Exit disposes the
 * shell host and the watchdog ponger, then stops the executer and the system-events watcher.
 */
using GarmeVan.Common;
using GarmeVan.Common.Module;
using GarmeVan.Common.RawInput;
using GarmeVan.Executer;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Vanara.PInvoke;

namespace GarmeVan.Shell
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        private readonly ShellHost _appShell = new ShellHost();

        public App()
        {
		}

        private async void App_Startup(object sender, StartupEventArgs e)
        {
            Assembly assembly = null;
            var additionalAssemblyNames = Array.Empty<string>();

            AssemblyHelper.LoadAssembliesFromSameFolder(assembly, additionalAssemblyNames);

            // Level 0x00ff lies in the range Windows shuts down last. SHUTDOWN_NORETRY makes
            // Windows end the process without a retry dialog if it is slow to respond.
            Vanara.PInvoke.Kernel32.SetProcessShutdownParameters(0x00ff, Vanara.PInvoke.Kernel32.SHUTDOWN.SHUTDOWN_NORETRY);

            SystemEventsWatcher.Start();

            RemoteRawInputHandlerExecuter.Instance.Start();

            // A lambda is used, so each call reads the executer's current handler instead of one
            // captured at this moment.
            RawInputHandler.Instance.GetRemoteRawInputHandler = () => RemoteRawInputHandlerExecuter.Instance.RemoteRawInputHandler;

            // 修正工作目录
            var currentDirectory = Directory.GetCurrentDirectory();
            var exeName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

            // When the process was started from another folder, the working directory moves to the
            // executable's folder. Later relative paths, such as skin\background.gif in the
            // background protector, depend on this.
            if (!File.Exists(Path.Combine(currentDirectory, exeName))) 
            {
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }

            // This runs last, so shell initialization sees the corrected working directory and a
            // running raw-input executer.
            await _appShell.InitializeAsync();
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
            _appShell.Dispose();

            Watchdog.Ponger.Current.Dispose();

            RemoteRawInputHandlerExecuter.Instance.Exit();

            SystemEventsWatcher.Stop();
        }
    }
}
