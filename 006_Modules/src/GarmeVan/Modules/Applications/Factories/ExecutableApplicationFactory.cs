/*
 * Copies the executable start parameters onto the watchdog's process section, creating the
 * watchdog and process sections if the configuration lacks them. Each launch field set here
 * overwrites what an existing process section held, while fields not named here keep their earlier
 * values.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Applications.Factories
{
    public class ExecutableApplicationFactory : ApplicationFactoryBase
    {
        public ExecutableApplicationFactory(DryIoc.Container container) : base(ApplicationKind.Executable, container)
        {
        }

        protected override void InitializeConfig(ApplicationConfig applicationConfig)
        {
            ExecutableApplicationStartParameters executableStartParameters = applicationConfig.StartParameters.Executable;
            WatchdogConfig watchdogConfig = applicationConfig.WatchdogConfig ?? new WatchdogConfig();
            watchdogConfig.Process = watchdogConfig.Process ?? new ProcessConfig();
            // The file path goes through GetFullPath, so environment references and relative paths
            // are resolved before launch.
            watchdogConfig.Process.FilePath = this.GetFullPath(executableStartParameters.FilePath);
            watchdogConfig.Process.Arguments = executableStartParameters.Arguments;
            watchdogConfig.Process.UseShellExecute = executableStartParameters.UseShellExecute;
            watchdogConfig.Process.StartAsChildProcess = executableStartParameters.StartAsChildProcess;
            watchdogConfig.Process.Verb = executableStartParameters.Verb;
            watchdogConfig.Process.ReportStandardOut = executableStartParameters.ReportStandardOut;
            watchdogConfig.Process.ReportStandardError = executableStartParameters.ReportStandardError;

            // Only a non-empty configured working directory replaces the current one; otherwise
            // the process section keeps whatever working directory it already had.
            if (!string.IsNullOrEmpty(executableStartParameters.WorkingDirectory))
            {
                watchdogConfig.Process.WorkingDirectory = this.GetFullPath(executableStartParameters.WorkingDirectory);
            }

            applicationConfig.WatchdogConfig = watchdogConfig;
        }
    }
}
