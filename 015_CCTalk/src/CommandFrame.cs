namespace CCTalk;

/// <summary>
/// Describes a CCTalk command frame.
/// </summary>
/// <typeparam name="THeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public class CommandFrame<THeaderType> : Frame<THeaderType>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommandFrame{THeaderType}"/> class.
    /// </summary>
    /// <param name="destinationAddress">
    /// Destination address.
    /// </param>
    /// <param name="header">
    /// THe command header with the CCTalk payload.
    /// </param>
    /// <param name="data">
    /// The command data.
    /// </param>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    public CommandFrame(byte destinationAddress, THeaderType header, byte[] data, CommandObserverBlock commandObserverBlock)
        : base(destinationAddress, header, data, commandObserverBlock)
    {
    }

    /// <summary>
    /// Creates a byte array representing the CCTalk frame.
    /// </summary>
    /// <param name="port">
    /// The <see cref="LockedSerialPort"/> which is connected to the device.
    /// </param>
    /// <param name="checksumType">
    ///     The type of checksum to use.
    /// </param>
    /// <param name="encryptionKey">
    /// An optional CCTalk encryption key. If specified, the frame will be encoded
    /// using eSSP encryption.
    /// </param>
    /// <returns>
    /// A buffer containing the CCTalk frame.
    /// </returns>
    public byte[] AsBytes(LockedSerialPort port, ChecksumType checksumType, int? encryptionKey)
    {
        //	Set the command frame (send buffer)
        var toSend = new byte[5 + this.Length];

        //	Destination
        toSend[0] = this.Destination;

        //	Length of data
        toSend[1] = this.Length;

        //	Source
        toSend[2] = 1;

        //	Command/Response Type
        toSend[3] = (byte)(object)this.Header;

        //	The data
        this.Data.CopyTo(toSend, 4);

        //	Calculate checksum
        toSend = CalcChecksum(toSend, this.Data, checksumType);
        this.CommandObserverBlock.AddEntry(
                                           CommandObserverEntryType.CommandUnencrypted,
                                           this.Length == 0
                                               ? ByteArrayToString(toSend)
                                               : ByteArrayToString(toSend) + " Data: " +
                                                 ByteArrayToString(this.Data) + " ASCII: " +
                                                 ByteArrayToASCII(this.Data));

        //	Encode with encryption
        if (encryptionKey.HasValue)
        {
            DataEncrypter.EncryptData(toSend, 2, 5 + this.Data.Length - 2, encryptionKey.Value);
            this.CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandEncrypted, ByteArrayToString(toSend));
        }

        return toSend;
    }

    /// <summary>
    /// Returns a <see cref="string"/> describing the current <see cref="CommandFrame{THeaderType}"/> instance.
    /// </summary>
    /// <returns>
    /// A string.
    /// </returns>
    public override string ToString()
    {
        string data = this.Data.Length == 0
                          ? "none"
                          : ByteArrayToString(this.Data) + " (ASCII: " + ByteArrayToASCII(this.Data) + ")";
        // ReSharper disable once SuspiciousTypeConversion.Global
        string command = this.Header.ToString();

        return string.Format("Destination: {0} Source: 1 Header: {1} Data: {2}", this.Destination, command, data);
    }
}
