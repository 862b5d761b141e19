using System;

namespace CCTalk
{
    /// <summary>
    /// Sends Value as two bytes in BitConverter's machine byte order, low byte first on
    /// little-endian hardware.
    /// </summary>
    public class UShortCommandPayload : ICommandPayload
    {
        public ushort Value;

        public byte[] AsBytes()
        {
            return BitConverter.GetBytes(Value);
        }
    }
}
