/*
 * Encodes the boolean as a single payload byte: 1 for true, 0 for false.
 */
namespace CCTalk
{
    public class BoolCommandPayload : ICommandPayload
    {
        public bool Value;

        public byte[] AsBytes()
        {
            return new[] {(byte) (Value ? 1 : 0)};
        }
    }
}
