using System;
using System.Linq;
using System.Text;

namespace CCTalk;

/// <summary>
/// Base class for CCTalk frames.
/// </summary>
public abstract class Frame
{
    /// <summary>
    ///     Maximum response reply data timeout in milliseconds.
    /// </summary>
    public const int ResponseDataTimeoutInMilliseconds = 50;

    /// <summary>
    ///     Maximum response start timeout in milliseconds.
    /// </summary>
    public const int ResponseStartTimeoutInMilliseconds = 2000;

    /// <summary>
    ///     Maximum response start timeout in milliseconds for test commands.
    /// </summary>
    public const int ResponseTestStartTimeoutInMilliseconds = 100;

    /// <summary>
    ///     Command/response data.
    /// </summary>
    public byte[] Data;

    /// <summary>
    /// Destination address.
    /// </summary>
    public byte Destination;

    /// <summary>
    ///     Number of data bytes to follow.
    /// </summary>
    public byte Length;

    /// <summary>
    /// The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </summary>
    protected readonly CommandObserverBlock CommandObserverBlock;

    /// <summary>
    /// Initializes a new instance of the <see cref="Frame"/> class.
    /// </summary>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    protected Frame(CommandObserverBlock commandObserverBlock)
    {
        this.CommandObserverBlock = commandObserverBlock;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Frame"/> class.
    /// </summary>
    /// <param name="destinationAddress">
    /// Device address.
    /// </param>
    /// <param name="data">
    /// The data.
    /// </param>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    protected Frame(byte destinationAddress, byte[] data, CommandObserverBlock commandObserverBlock)
        : this(commandObserverBlock)
    {
        data ??= Array.Empty<byte>();

        this.Destination = destinationAddress;
        this.Length = (byte)data.Length;
        this.Data = new byte[this.Length];

        data.CopyTo(this.Data, 0);
    }

    /// <summary>
    /// Calculates the checksum for a buffer.
    /// </summary>
    /// <param name="buffer">
    /// The buffer.
    /// </param>
    /// <param name="data">
    /// The data.
    /// </param>
    /// <param name="checksumType">
    /// The checksum type to use.
    /// </param>
    /// <returns>
    /// An array of bytes with the checksum calculated.
    /// </returns>
    protected static byte[] CalcChecksum(byte[] buffer, byte[] data, ChecksumType checksumType)
    {
        var toSend = (byte[])buffer.Clone();

        if (checksumType == ChecksumType.Addition8)
        {
            toSend[4 + data.Length] = ChecksumHelper.CalcAddition8(toSend, 4 + data.Length);
        }
        else if (checksumType == ChecksumType.Crc16)
        {
            var crcBufferData = new byte[3 + byte.MaxValue];
            crcBufferData[0] = toSend[0];
            crcBufferData[1] = toSend[1];
            crcBufferData[2] = toSend[3];
            for (var idx = 0; idx < data.Length; idx++)
            {
                crcBufferData[idx + 3] = data[idx];
            }

            uint checksum = ChecksumHelper.CalcCrc16(crcBufferData, 3 + data.Length);
            toSend[2] = (byte)(checksum & 0xFF);
            toSend[4 + data.Length] = (byte)((checksum >> 8) & 0xFF);
        }

        return toSend;
    }

    /// <summary>
    /// Converts a byte array to an ASCII string.
    /// </summary>
    /// <param name="ba">
    /// The byte array to convert.
    /// </param>
    /// <returns>
    /// A string representation of the specified byte array.
    /// </returns>
    public static string ByteArrayToASCII(byte[] ba) =>
        new string(ba.Select(Convert.ToChar)
            .Select(c => char.IsControl(c)
                         ? '.'
                         : c).ToArray());
    
    /// <summary>
    /// Converts a byte array to a string.
    /// </summary>
    /// <param name="ba">
    /// The byte array to convert.
    /// </param>
    /// <returns>
    /// A string representation of the specified byte array.
    /// </returns>
    public static string ByteArrayToString(byte[] ba)
    {
        var hex = new StringBuilder(ba.Length * 3);
        foreach (var b in ba)
        {
            hex.AppendFormat("{0:d3} ", b);
        }

        return hex.ToString()
            .Trim();
    }
}
