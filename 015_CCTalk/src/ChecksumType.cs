/*
 * Lists the checksum kinds an ICommandContext can report; Unknown is zero.
 */
namespace CCTalk
{
  public enum ChecksumType
  {
    Unknown = 0,
    Addition8,
    Crc16
  }
}
