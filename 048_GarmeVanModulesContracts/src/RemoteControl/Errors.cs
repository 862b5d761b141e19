/*
 * Bit flags for remote-control error states. Each member uses its own bit, so several can be set
 * at once.
 */
using System;

namespace GarmeVan.Modules.Contracts.RemoteControl
{
    [Flags]
    public enum Errors
    {
        /// <summary>
        /// Zero means that no flag is set. Test the other members with a bitwise AND or HasFlag.
        /// </summary>
        None                        = 0,
        UnableToFindService         = 1 << 0,
        NotRegisteredToSiteRemote   = 1 << 1,
        UnknownRegistrationError    = 1 << 2,
        ConnectionLost              = 1 << 3,
        ConnectingFailed            = 1 << 4,
        Connecting                  = 1 << 5,
        Disabled                    = 1 << 6,
        NotConfigured               = 1 << 7,
    }
}
