/*
 * Builds the watchdog process settings for a UWP application by handing the UWP start parameters
 * to ProcessLaunchHelpers. Also resolves a package's full name through the native package methods.
 */
using GarmeVan.Configuration;
using GarmeVan.Uwp;
using System;
using Vanara;

namespace GarmeVan.Modules.Applications.Factories
{
    public class UwpApplicationFactory : ApplicationFactoryBase
    {
        public UwpApplicationFactory(DryIoc.Container container) : base(ApplicationKind.Uwp, container)
        {
        }

        protected override void InitializeConfig(ApplicationConfig applicationConfig)
        {
            UwpApplicationStartParameters uwpStartParameters = applicationConfig.StartParameters.Uwp;
            WatchdogConfig watchdogConfig = applicationConfig.WatchdogConfig ?? new WatchdogConfig();
            // Replaces any existing process section outright, whereas the other factories fill in
            // an existing one.
            watchdogConfig.Process = ProcessLaunchHelpers.CreateProcessConfig(uwpStartParameters);

            applicationConfig.WatchdogConfig = watchdogConfig;
        }

        /// <summary>
        /// Prefers FamilyName when it is set and falls back to Name, looked up as a full package
        /// name; when both are null or empty it throws.
        /// </summary>
        internal static string ResolvePackageFullName(UwpPackageName packageName)
        {
            if (!string.IsNullOrEmpty(packageName.FamilyName))
            {
                return NativeUWPMethods.GetFullPackageName(packageName.FamilyName, NativeUWPMethods.UWPPackageIdentifierType.FamilyName);
            }
            else if (!string.IsNullOrEmpty(packageName.Name))
            {
                return NativeUWPMethods.GetFullPackageName(packageName.Name, NativeUWPMethods.UWPPackageIdentifierType.FullPackageName);
            }

            throw new Exception($"Unable to create unique id for {packageName.Name}");
        }
    }
}
