/*
 * Launches an HTML start page through ElectronProcessHelper, using a host script located in the
 * process's current directory and passing the page as additional arguments. The resulting
 * executable, arguments and working directory go into the watchdog's process section, which is
 * created if absent.
 */
using GarmeVan.Configuration;
using GarmeVan.Common.Module;
using System.IO;

namespace GarmeVan.Modules.Applications.Factories
{
    public class HtmlApplicationFactory : ApplicationFactoryBase
    {
        public HtmlApplicationFactory(DryIoc.Container container) : base(ApplicationKind.Html, container)
        {
        }

        protected override void InitializeConfig(ApplicationConfig applicationConfig)
        {
            HtmlApplicationParameters htmlStartupParameters = applicationConfig.StartParameters.Html;
            WatchdogConfig watchdogConfig = applicationConfig.WatchdogConfig ?? new WatchdogConfig();

            string currentDirectory = Directory.GetCurrentDirectory();
            if (string.IsNullOrEmpty(htmlStartupParameters.StartPage))
            {
                throw new InvalidDataException(StringResolver.GetString(-1889599669));
            }

            // The start page is handed to the helper as configured, without GetFullPath, unlike
            // the script paths in the other factories.
            var electronHelper = new ElectronProcessHelper(Path.Combine(currentDirectory, StringResolver.GetString(-1889599576))) { AdditionalArguments = htmlStartupParameters.StartPage };
            watchdogConfig.Process = watchdogConfig.Process ?? new ProcessConfig();
            watchdogConfig.Process.FilePath = electronHelper.ElectronFilePath;
            watchdogConfig.Process.Arguments = electronHelper.Arguments;
            // Without an explicit working directory, the start page's folder is used; for a bare
            // file name Path.GetDirectoryName returns an empty string.
            watchdogConfig.Process.WorkingDirectory = htmlStartupParameters.WorkingDirectory ?? Path.GetDirectoryName(htmlStartupParameters.StartPage);
            
            applicationConfig.WatchdogConfig = watchdogConfig;
        }
    }
}
