using DryIoc;
using GarmeVan.Common.Module;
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
