// ReSharper disable InconsistentNaming
namespace CCTalk
{
    public class ByteBufferPayload : ICommandPayload
    {
        public byte[] Buffer;

        public ByteBufferPayload(byte[] buffer)
        {
            Buffer = buffer;
        }

        public byte[] AsBytes()
        {
            // Returns the stored array itself, so a later change to it also changes what is sent.
            return Buffer;
        }

        /// <summary>
        /// The params form lets callers list the bytes inline; From(0x01, 0x02) gives a two-byte
        /// payload.
        /// </summary>
        public static ByteBufferPayload From(params byte[] buffer)
        {
            return new ByteBufferPayload(buffer);
        }
    }
}
