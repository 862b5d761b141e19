using System;
using System.Linq;

namespace CCTalk;

/// <summary>
/// Describes a CCTalk response frame.
/// </summary>
/// <typeparam name="THeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public class ResponseFrame<THeaderType> : Frame<THeaderType>
{
    /// <summary>
    ///     Gets a value indicating whether the checksum was correct.
    /// </summary>
    public bool IsChecksumCorrect { get; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResponseFrame{THeaderType}"/> class.
    /// </summary>
    /// <param name="destinationAddress">
    /// The destination address of the response frame.
    /// </param>
    /// <param name="header">
    /// The header type of the response frame.
    /// </param>
    /// <param name="data">
    /// The data received with the response frame.
    /// </param>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    public ResponseFrame(byte destinationAddress, THeaderType header, byte[] data, CommandObserverBlock commandObserverBlock)
        : base(destinationAddress, header, data, commandObserverBlock)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ResponseFrame{THeaderType}"/> class.
    /// </summary>
    /// <param name="destinationAddress">
    /// The destination address of the response frame.
    /// </param>
    /// <param name="port">
    /// A <see cref="LockedSerialPort"/> connected to the device.
    /// </param>
    /// <param name="checksumType">
    ///     The type of checksum to use.
    /// </param>
    /// <param name="encryptionKey">
    /// An optional CCTalk encryption key. If specified, this key will be used to attempt
    /// to detect Encrypted eSSP-based equipment.
    /// </param>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    public ResponseFrame(byte destinationAddress, LockedSerialPort port, ChecksumType checksumType, int? encryptionKey, CommandObserverBlock commandObserverBlock)
        : base(commandObserverBlock)
    {
        int currentReadTimeout = port.ReadTimeout;

        try
        {
            byte readBytes = 0;
            var buffer = new byte[5 + byte.MaxValue];

            readBytes = ReadHeader(port, readBytes, buffer);
            readBytes = ReadData(port, readBytes, buffer);
            readBytes = ReadChecksum(port, readBytes, buffer);

            //	Trim buffer to only contain the actual bytes read.
            Array.Resize(ref buffer, 5 + buffer[1]);

            RawBytes = (byte[])buffer.Clone();
            byte[] rawBytesBeforeDecrypt = null;
            if (encryptionKey.HasValue)
            {
                rawBytesBeforeDecrypt = (byte[])buffer.Clone();
                DataEncrypter.DecryptData(buffer, 2, (5 + buffer[1]) - 2, encryptionKey.Value);
            }
            this.BufferToFrameData(buffer);

            if (encryptionKey.HasValue)
            {
                this.CommandObserverBlock.AddEntry(CommandObserverEntryType.ResponseEncrypted, ByteArrayToString(rawBytesBeforeDecrypt));
            }

            this.CommandObserverBlock.AddEntry(
                                               CommandObserverEntryType.ResponseUnencrypted,
                                               this.Length == 0
                                                   ? $"{ByteArrayToString(buffer)} {Header}({(byte)(object)Header})"
                                                   : $"{ByteArrayToString(buffer)} {Header}({(byte)(object)Header}) Data: {ByteArrayToString(Data)} ASCII: {ByteArrayToASCII(Data)}");
            this.IsChecksumCorrect = this.CheckChecksum(buffer, this.Data, checksumType);
            if (!this.IsChecksumCorrect)
            {
                HasFailed = true;
            }
        }

        catch (TimeoutException)
        {
            HasFailed = true;
        }
        finally
        {
            port.ReadTimeout = currentReadTimeout;
        }
    }

    public bool HasFailed { get; }

    /// <summary>
    ///     Raw response bytes in received form.
    /// </summary>
    public byte[] RawBytes { get; }

    private bool CheckChecksum(byte[] buffer, byte[] data, ChecksumType checksumType) =>
        CalcChecksum(buffer, data, checksumType).SequenceEqual(buffer);

    private void BufferToFrameData(byte[] buffer)
    {
        this.Destination = buffer[0];
        this.Length = buffer[1];
        this.Header = (THeaderType)(object)buffer[3];
        this.Data = new byte[this.Length];
        for (var idx = 0; idx < this.Length; idx++)
        {
            this.Data[idx] = buffer[4 + idx];
        }
    }

    private static byte ReadChecksum(LockedSerialPort port, byte readBytes, byte[] buffer)
    {
        buffer[4 + buffer[1]] = (byte)port.ReadByte();
        readBytes++;
        return readBytes;
    }

    private static byte ReadData(LockedSerialPort port, byte readBytes, byte[] buffer)
    {
        for (var i = 0; i < buffer[1]; i++)
        {
            buffer[4 + i] = (byte)port.ReadByte();
            readBytes++;
        }

        return readBytes;
    }

    private static byte ReadHeader(LockedSerialPort port, byte readBytes, byte[] buffer)
    {
        buffer[0] = (byte)port.ReadByte();
        readBytes++;

        port.ReadTimeout = Frame.ResponseDataTimeoutInMilliseconds;

        buffer[1] = (byte)port.ReadByte();
        readBytes++;

        buffer[2] = (byte)port.ReadByte();
        readBytes++;

        buffer[3] = (byte)port.ReadByte();
        readBytes++;

        return readBytes;
    }

    public bool IsEchoReply(byte[] commandBytes)
    {
        return RawBytes.SequenceEqual(commandBytes);
    }
}
