using System.Linq;
using DryIoc;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Areas.Data;
using GarmeVan.Modules.Contracts.Localization;

namespace GarmeVan.Runtime
{
    public sealed partial class Module
    {
        /// <summary>Pipe names and configuration file templates of the runtime.</summary>
        private static class Constants
        {
            /// <summary>The runtime's own server, which the modules are published on.</summary>
            public const string RuntimeServerAddress = MessageServerNames.Runtime;

            /// <summary>The service's server (and the container key of its client).</summary>
            public const string RuntimeClientAddress = MessageServerNames.Service;

            /// <summary>The content service's server (and the container key of its client).</summary>
            public const string RuntimeClientAddressService = MessageServerNames.ContentService;

            /// <summary>The name the runtime's clients give themselves.</summary>
            public const string RuntimeServiceAddress = MessageServerNames.Runtime;

            /// <summary>The main configuration file, read through the service.</summary>
            public const string ServicePath = @"@{ProgramData}\Config\GarmeVan.config";

            /// <summary>The client settings file.</summary>
            public const string RuntimePath = @"@{ProgramData}\Config\ClientSettings.json";
        }

        /// <summary>The localization module is created before the configuration is loaded.</summary>
        private void SetupLocalization()
        {
            container.Resolve<ILocalization>();
        }

        /// <summary>
        /// Creates the areas <see cref="KnownAreaNames"/> names: All spans every screen; Main is the configured main area
        /// (the primary screen when none is configured, also the parent the runtime's windows call Desktop) and docks the
        /// taskbar, the virtual keyboard and the work-area reducer, leaving the rest to the work area.
        /// </summary>
        private void CreateAreas()
        {
            var areas = container.Resolve<IAreas>();
            areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.All, RawArea = new RawArea(0, 0, 1, 1, UnitMode.Percentage, MonitorReference.None) });
            var main = config.Ui?.MainArea ?? new AreaConfig { RawArea = new RawArea(0, 0, 1, 1, UnitMode.Percentage, MonitorReference.Primary) };
            main.Name = KnownAreaNames.Main;
            main.Aliases = (main.Aliases ?? new string[0]).Append(nameof(BuiltInAreas.Desktop)).ToArray();
            areas.CreateAreaWithConfig(main);
            areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.Taskbar, ParentName = KnownAreaNames.Main, DockType = AreaDockType.Bottom, Size = Unit1D.Empty });
            areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.VirtualKeyboard, ParentName = KnownAreaNames.Main, DockType = AreaDockType.Bottom, Size = Unit1D.Empty });
            areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.WorkAreaReducer, ParentName = KnownAreaNames.Main, DockType = AreaDockType.Top, Size = Unit1D.Empty });
            areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.WorkArea, AreaType = AreaType.WorkArea, ParentName = KnownAreaNames.Main, DockType = AreaDockType.Fill, Priority = 1 });
        }

        /// <summary>Access control between lockdown and start-up info; the tree names no check for it.</summary>
        private void ControlAccess()
        {
        }
    }

    /// <summary>Container keys under which <see cref="Module"/> registers its message clients and the configuration.</summary>
    internal static class IoC
    {
        public const string RuntimeMessageClient = MessageServerNames.Service;
        public const string ServiceMessageClient = MessageServerNames.ContentService;
        public const string Configuration = "original";
    }
}
