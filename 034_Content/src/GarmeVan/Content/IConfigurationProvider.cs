/*
 * Exposes the current configuration and an event raised when it changes.
 */
using System;

namespace GarmeVan.Content {
    internal interface IConfigurationProvider {
        IConfiguration Configuration { get; }
        event EventHandler<EventArgs> ConfigurationChanged;
    }
}
