/*
 * Mutable command context. Its copy constructor takes every setting from another context, so a
 * caller can change one value, such as the address or the timeout, without altering the source
 * context.
 */
namespace CCTalk
{
    public class CommandContext : ICommandContext
    {
        /// <summary>
        /// The 2000 ms default matches the fixed value in BroadcastCommandContext and Device's
        /// default.
        /// </summary>
        public int ResponseStartTimeoutInMilliseconds { get; set; } = 2000;

        public CommandContext()
        {
        }
        /// <summary>
        /// Copies the values as they are read now. For a Device, reading ChecksumType or
        /// OptionFlags here can send a command to the device.
        /// </summary>
        public CommandContext(ICommandContext other)
        {
            ResponseStartTimeoutInMilliseconds = other.ResponseStartTimeoutInMilliseconds;
            Port = other.Port;
            Address = other.Address;
            EncryptionKey = other.EncryptionKey;
            IsEcho = other.IsEcho;
            ChecksumType = other.ChecksumType;
            OptionFlags = other.OptionFlags;
        }

        public LockableSerialPort Port { get; set; }

        public byte Address { get; set; }

        public int? EncryptionKey { get; set; }
        public bool? IsEcho { get; set; }
        public ChecksumType ChecksumType { get; set; }

        public byte OptionFlags { get; set; }
    }
}
