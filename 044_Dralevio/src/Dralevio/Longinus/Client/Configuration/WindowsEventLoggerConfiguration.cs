using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Configuration
{
    /// <summary>Settings of the Windows event-log bridge: the lowest level passed on, and the channels read.</summary>
    [ConfigurationElement]
    public class WindowsEventLoggerConfiguration
    {
        [ConfigurationProperty]
        public string LogLevel { get; set; }

        [ConfigurationProperty]
        public bool Application { get; set; }

        [ConfigurationProperty]
        public bool System { get; set; }
    }
}
