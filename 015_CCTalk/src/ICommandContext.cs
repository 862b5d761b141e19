/*
 * Per-device settings a command reads: serial port, address, reply timeout, optional key, echo
 * state, checksum and option bits.
 */
namespace CCTalk
{
  public interface ICommandContext
  {
    int ResponseStartTimeoutInMilliseconds { get; }
    LockableSerialPort Port { get; }
    byte Address { get; }
    int? EncryptionKey { get; }
    bool? IsEcho { get; set; }
    ChecksumType ChecksumType { get; }
    byte OptionFlags { get; }
  }
}
