using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.Plugin.Tinkerforge
{
    public class TinkerforgePluginConfiguration
    {
        public string Host { get; set; } = "localhost";

        public int Port { get; set; } = 4280;

        public string Authentication { get; set; }

        /// <summary>
        /// Gets or sets the time in seconds the plugin should wait for all connected Tinkerforge devices to respond.
        /// </summary>
        public float EnumerationWaitPeriodInSeconds { get; set; } = 0.5f;
    }
}
