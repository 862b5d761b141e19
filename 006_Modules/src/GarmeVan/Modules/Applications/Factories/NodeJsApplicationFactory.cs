/*
 * Configures a Node.js application. The required start script is resolved with GetFullPath and
 * placed between two copies of one resolved string to form the argument line of an executable
 * located in the current directory. The watchdog and its process section are created if absent,
 * and the working directory defaults to the script's folder.
 */
using GarmeVan.Configuration;
using System.IO;

namespace GarmeVan.Modules.Applications.Factories
{
    public class NodeJsApplicationFactory : ApplicationFactoryBase
    {
        public NodeJsApplicationFactory(DryIoc.Container container) : base(ApplicationKind.NodeJs, container)
        {
        }

        protected override void InitializeConfig(ApplicationConfig applicationConfig)
        {
            NodeJsApplicationStartParameters nodeJsStartParameters = applicationConfig.StartParameters.NodeJs;
            WatchdogConfig watchdogConfig = applicationConfig.WatchdogConfig ?? new WatchdogConfig();

            // The executable is anchored at the process's current directory, not at the entry
            // assembly folder that GetFullPath uses for relative paths.
            string currentDirectory = Directory.GetCurrentDirectory();
            if (string.IsNullOrEmpty(nodeJsStartParameters.StartScript))
            {
                throw new InvalidDataException(StringResolver.GetString(-1889599640));
            }

            string startScriptPath = this.GetFullPath(nodeJsStartParameters.StartScript);
            watchdogConfig.Process = watchdogConfig.Process ?? new ProcessConfig();
            watchdogConfig.Process.FilePath = Path.Combine(currentDirectory, StringResolver.GetString(-1889599614));
            watchdogConfig.Process.Arguments = StringResolver.GetString(-1889599515) + startScriptPath + StringResolver.GetString(-1889599515);
            watchdogConfig.Process.WorkingDirectory = nodeJsStartParameters.WorkingDirectory ?? Path.GetDirectoryName(startScriptPath);

            applicationConfig.WatchdogConfig = watchdogConfig;
        }
    }
}
