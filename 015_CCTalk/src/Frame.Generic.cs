namespace CCTalk;

/// <summary>
/// Base class for CCTalk frames.
/// </summary>
/// <typeparam name="THeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public abstract class Frame<THeaderType> : Frame
{
    /// <summary>
    ///     The frame command/response type.
    /// </summary>
    /// <remarks>
    ///     THeaderType is necessary (generic type cannot be cast to byte directly)
    /// </remarks>
    public THeaderType Header;

    /// <summary>
    /// Initializes a new instance of the <see cref="Frame"/> class.
    /// </summary>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    protected Frame(CommandObserverBlock commandObserverBlock)
        : base(commandObserverBlock)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Frame"/> class.
    /// </summary>
    /// <param name="destinationAddress">Destination address</param>
    /// <param name="header">Command/response type</param>
    /// <param name="data">Data bytes to send</param>
    /// <param name="commandObserverBlock">
    ///     The <see cref="CommandObserverBlock"/> to use when observing command execution.
    /// </param>
    public Frame(byte destinationAddress, THeaderType header, byte[] data, CommandObserverBlock commandObserverBlock)
        : base(destinationAddress, data, commandObserverBlock) =>
        this.Header = header;

    /// <summary>
    /// Returns a <see cref="string"/> describing the current <see cref="Frame{THeaderType}"/> instance.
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

        return string.Format("Destination: {0} Header: {1} Data: {2}", this.Destination, command, data);
    }
}
