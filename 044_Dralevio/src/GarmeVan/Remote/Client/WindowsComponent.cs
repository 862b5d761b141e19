using System;

using Dralevio.Common.Components;
using Dralevio.Common;
using GarmeVan.Remote.Client.Instrumentation;
using Dralevio.Framework.Diagnostic;

namespace GarmeVan.Remote.Client
{
    public class WindowsComponent : IComponent
    {
        private static readonly ILogger logger = LoggerFactory.Default.Create(
            "Dralevio.Longinus.Client.WindowsComponent");

        private RegistrySettings?          localSettings;
        private ProcessLocator?            processHelper;
        private PerformanceCounterHelper?  performanceCounterHelper;
        private TerminalSessionHelper?     terminalSessionHelper;
        private OsHelper?                  osHelper;
        private global::GarmeVan.Remote.Client.Instrumentation.WmiHelper?     wmiHelper;
        private GeoLocationWatcher?        geoCoordinateWatcher;
        private MonitorInfoReader?         monitorHelper;

        public WindowsComponent()
        {
        }

        public void Initialize(IServiceLocator svLocator, object arguments)
        {
            IEnvironmentDescription env = svLocator.GetEnvironmentDescription();

            localSettings = new RegistrySettings();
            processHelper = new ProcessLocator();
            performanceCounterHelper = new PerformanceCounterHelper();
            terminalSessionHelper = new TerminalSessionHelper();
            osHelper = new OsHelper();
            wmiHelper = new global::GarmeVan.Remote.Client.Instrumentation.WmiHelper();
            geoCoordinateWatcher = new GeoLocationWatcher();
            monitorHelper = new MonitorInfoReader(env);

            try {
                logger.Info("OrganaNative.nativeDotNET.Windows.WindowsComponent.Initialize :: querying SAS DLL");
                k_SASManager.QueryInstance();
            }
            catch (Exception ex) {
                logger.Warn(ex, "OrganaNative.nativeDotNET.Windows.WindowsComponent.Initialize :: caught an exception: {0}", ex.Message);
            }

            logger.Info("OrganaNative.nativeDotNET.Windows.WindowsComponent.Initialize is successfull");
        }

        public object FindService(Type type)
        {
            if (type == typeof(ILocalSettings))
                return this.localSettings;
            else if (type == typeof(IProcessHelper))
                return this.processHelper;
            else if (type == typeof(IPerformanceCounterHelper))
                return this.performanceCounterHelper;
            else if (type == typeof(ITerminalSessionHelper))
                return terminalSessionHelper;
            else if (type == typeof(IOsHelper))
                return this.osHelper;
            else if (type == typeof(IWmiHelper))
                return this.wmiHelper;
            else if (type == typeof(global::GarmeVan.Remote.Client.GarmeVan.IGeoCoordinateWatcher))
                return this.geoCoordinateWatcher;
            else if (type == typeof(global::GarmeVan.Remote.Client.Instrumentation.IMonitorHelper))
                return this.monitorHelper;

            return null;
        }

        public void Dispose()
        {
            k_SASManager.ReleaseInstance();
        }
    }
}
