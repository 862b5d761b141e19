/*
 * Source of command data; AsBytes returns the payload bytes, or an empty array when there are
 * none.
 */
namespace CCTalk
{
  public interface ICommandPayload
  {
    byte[] AsBytes();
  }
}
