/*
 * Plain settings record describing one device registration and how it starts.
 */
namespace GarmeVan.Configuration
{
    public class DeviceRegistrationConfig
    {
        /// <summary>
        /// Typed as object, so any value fits here.
        /// </summary>
        public object Config { get; set; }

        public bool LogErrors { get; set; }

        public string Name { get; set; }

        public DeviceStartMode StartMode { get; set; }

        public string Type { get; set; }
    }
}
