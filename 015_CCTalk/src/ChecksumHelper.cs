using System.Linq;

namespace CCTalk;

/// <summary>
///     Helper class to calculate checksums.
/// </summary>
public static class ChecksumHelper
{
    /// <summary>
    ///     Calc an 8-bit additive checksum.
    /// </summary>
    /// <param name="buffer">
    ///     A byte array.
    /// </param>
    /// <param name="size">
    ///     The number of bytes in <see cref="buffer"/> to use.
    /// </param>
    /// <returns>
    ///     An 8-bit checksum.
    /// </returns>
    public static byte CalcAddition8(byte[] buffer, int size) => (byte)(256 - buffer.Take(size).Sum(p => p));

    /// <summary>
    ///     Calc a 16-bit CRC checksum.
    /// </summary>
    /// <param name="bytes">
    ///     The bytes to check.
    /// </param>
    /// <param name="size">
    ///     The number of bytes in <see cref="bytes"/> to use.
    /// </param>
    /// <returns>
    ///     A 16-bit CRC checksum.
    /// </returns>
    public static uint CalcCrc16(byte[] bytes, int size)
    {
        const uint crcPolynome = 0x1021; // CCITT polynomial
        uint crc = 0;

        for (var byteIdx = 0; byteIdx < (size * 8) + 16; byteIdx++)
        {
            var highBitSet = (crc & 0x8000) != 0;

            crc <<= 1;
            if (byteIdx < (size * 8) && (bytes[byteIdx / 8] & (1 << (7 - (byteIdx % 8)))) > 0)
            {
                crc |= 1;
            }

            if (highBitSet)
            {
                crc ^= crcPolynome;
            }
        }

        return crc;
    }

    /// <summary>
    ///     Detect the <see cref="CCTalk.ChecksumType"/> that should be used when communicating with a given device.
    /// </summary>
    /// <returns>
    ///     The <see cref="CCTalk.ChecksumType"/> to use, or <see cref="ChecksumType.Unknown"/> if it could not be detected.
    /// </returns>
    public static ChecksumType DetectChecksumType(ICommandContext context)
    {
        var commandContext = new CommandContext
        {
            ResponseStartTimeoutInMilliseconds = context.ResponseStartTimeoutInMilliseconds,
            Port = context.Port,
            Address = context.Address,
            EncryptionKey = context.EncryptionKey,
            IsEcho = context.IsEcho,
            ChecksumType = context.EncryptionKey.HasValue ? ChecksumType.Crc16 : ChecksumType.Addition8,
        };

        if (Commands.Core.SimplePoll.Execute(commandContext))
        {
            return commandContext.ChecksumType;
        }

        commandContext.ChecksumType = commandContext.ChecksumType == ChecksumType.Addition8
                                      ? ChecksumType.Crc16
                                      : ChecksumType.Addition8;

        return Commands.Core.SimplePoll.Execute(commandContext)
               ? commandContext.ChecksumType
               : ChecksumType.Unknown;
    }
}
