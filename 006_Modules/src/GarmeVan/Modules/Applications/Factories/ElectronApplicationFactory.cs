/*
 * Turns an Electron application entry into a process launch. The start script is required and
 * resolved to a full path, and ElectronProcessHelper derives the executable and argument line from
 * it. Those values are written into the watchdog's process section, and the watchdog and process
 * sections are created when absent. A newly created process section reports both standard output
 * and standard error, while an existing one keeps its own flags; the working directory defaults to
 * the script's folder.
 */
using GarmeVan.Configuration;
using GarmeVan.Common.Module;
using System.IO;

namespace GarmeVan.Modules.Applications.Factories
{
    public class ElectronApplicationFactory : ApplicationFactoryBase
    {
        public ElectronApplicationFactory(DryIoc.Container container) : base(ApplicationKind.Electron, container)
        {
        }

        protected override void InitializeConfig(ApplicationConfig applicationConfig)
        {
            ElectronApplicationStartParameters electronStartParameters = applicationConfig.StartParameters.Electron;
            WatchdogConfig watchdogConfig = applicationConfig.WatchdogConfig ?? new WatchdogConfig();
            // A missing start script is rejected before any path work, since every launch value
            // below is derived from it.
            if (string.IsNullOrEmpty(electronStartParameters.StartScript))
            {
                throw new InvalidDataException(StringResolver.GetString(-1889599640));
            }

            string startScript = this.GetFullPath(electronStartParameters.StartScript);
            ElectronProcessHelper electronHelper = new ElectronProcessHelper(startScript)
            {
                AllowInspect = electronStartParameters.InspectScript,
                BreakInspect = electronStartParameters.InspectBreakScript,
                RemoteDebuggingPort = -1
            };

            watchdogConfig.Process = watchdogConfig.Process ?? new ProcessConfig
            {
                ReportStandardOut = true,
                ReportStandardError = true,
            };
            watchdogConfig.Process.FilePath = electronHelper.ElectronFilePath;
            watchdogConfig.Process.Arguments = electronHelper.Arguments;
            // A configured working directory is used as given, without GetFullPath, unlike the
            // script path.
            watchdogConfig.Process.WorkingDirectory = electronStartParameters.WorkingDirectory ?? Path.GetDirectoryName(startScript);

            applicationConfig.WatchdogConfig = watchdogConfig;
        }
    }
}
