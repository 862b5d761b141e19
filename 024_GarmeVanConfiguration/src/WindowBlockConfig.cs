/*
 * Holds how a matched window is handled: the handling mode, how it is closed, a grace period and
 * whether to terminate the process if closing fails. A new instance allows windows and closes them
 * by window message until these values are changed.
 */
namespace GarmeVan.Configuration
{
    using System;


    public class WindowBlockConfig : IEquatable<WindowBlockConfig>
    {
        public WindowBlockConfig()
        {
            this.WindowCloseMethod = WindowCloseMethod.WindowMessageClose;
            this.WindowHandlingMode = WindowHandlingMode.Allow;
        }


        public bool Equals(WindowBlockConfig other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality covers the close method, handling mode, command id, grace period and
            // terminate flag. DoNotReport and DoNotShowBlockDialog take no part, so two configs
            // that differ only there count as equal.
            return this.WindowCloseMethod == other.WindowCloseMethod && this.WindowHandlingMode == other.WindowHandlingMode
                && this.CommandId == other.CommandId && this.GracePeriodInSeconds == other.GracePeriodInSeconds
                && this.TerminateProcessWhenClosingFails == other.TerminateProcessWhenClosingFails;
        }

        public long CommandId { get; set; }

        public bool DoNotReport { get; set; }

        public bool DoNotShowBlockDialog { get; set; }

        public long GracePeriodInSeconds { get; set; }

        public bool TerminateProcessWhenClosingFails { get; set; }

        public WindowCloseMethod WindowCloseMethod { get; set; }

        public WindowHandlingMode WindowHandlingMode { get; set; }
    }
}
