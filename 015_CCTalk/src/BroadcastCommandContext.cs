/*
 * Fixed command context for ccTalk broadcast at address 0. It uses no encryption, the Addition8
 * checksum, zero option flags and a 2000 ms response start timeout. Only the port and the echo
 * setting come from the caller.
 */
namespace CCTalk
{
    public class BroadcastCommandContext : ICommandContext
    {
        public BroadcastCommandContext(LockableSerialPort port, bool isEcho)
        {
            Port = port;
            IsEcho = isEcho;
        }

        public int ResponseStartTimeoutInMilliseconds
        {
            get { return 2000; }
        }

        public LockableSerialPort Port { get; private set; }

        public byte Address
        {
            get { return 0; }
        }

        public int? EncryptionKey
        {
            get { return null; }
        }

        public bool? IsEcho { get; set; }

        public ChecksumType ChecksumType { get { return ChecksumType.Addition8; } }

        public byte OptionFlags
        {
            get { return 0; }
        }
    }
}
