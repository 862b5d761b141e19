using System.Threading;

namespace CCTalk;

/// <summary>
///     Base class describing a command.
/// </summary>
/// <typeparam name="TCommandPayload">
///     The type of the command payload class.
/// </typeparam>
/// <typeparam name="TResponseType">
///     The type of the command response class.
/// </typeparam>
/// <typeparam name="TCommandHeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
/// <typeparam name="TResponseHeaderType">
///     The type of the response header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public class Command<TCommandPayload, TResponseType, TCommandHeaderType, TResponseHeaderType>
    : CommandBase<TCommandHeaderType>
    where TCommandPayload : ICommandPayload
    where TResponseType : ICommandResponse<TCommandHeaderType, TResponseHeaderType>, new()
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="Command{TCommandPayload, TResponseType, TCommandHeaderType, TResponseHeaderType}"/> class.
    /// </summary>
    public Command(TCommandHeaderType header)
        : base(header)
    {
    }

    /// <summary>
    ///     Executes a command on a CCTalk peripheral device using a specific payload class.
    /// </summary>
    /// <param name="context">
    ///     A <see cref="ICommandContext"/> specifying the tcc port and target device.
    /// </param>
    /// <param name="payload">
    ///     A <see cref="ICommandPayload"/> containing the data to send.
    /// </param>
    /// <returns>
    ///     An instance of the <see cref="TResponseType"/> response type class.
    /// </returns>
    public TResponseType Execute(ICommandContext context, TCommandPayload payload)
    {
        byte[] data = payload.AsBytes();

        //	Lock the port for the entire command duration to avoid conflicts with other commands.
        using (LockedSerialPort port = context.Port.Lock())
        {
            CommandObserverBlock commandObserverBlock = CommandObserverBlock.Create(Header, port.PortName, context);
            var command = new CommandFrame<TCommandHeaderType>(
                                                               context.Address,
                                                               Header,
                                                               data,
                                                               commandObserverBlock);

            var result = new TResponseType { CommandObserverBlock = commandObserverBlock };

            byte[] commandBytes = command.AsBytes(port, context.ChecksumType, context.EncryptionKey);
            port.Write(commandBytes, 0, commandBytes.Length);

            port.ReadTimeout = context.ResponseStartTimeoutInMilliseconds;

            var responseFrame = new ResponseFrame<TResponseHeaderType>((byte)1,
                                                                       port,
                                                                       context.ChecksumType,
                                                                       context.EncryptionKey,
                                                                       commandObserverBlock);

            if (!responseFrame.HasFailed)
            {
                context.IsEcho ??= responseFrame.IsEchoReply(commandBytes);
                if (context.IsEcho.GetValueOrDefault())
                {
                    port.ReadTimeout = context.ResponseStartTimeoutInMilliseconds;

                    responseFrame = new ResponseFrame<TResponseHeaderType>((byte)1,
                                                                           port,
                                                                           context.ChecksumType, context.EncryptionKey,
                                                                           commandObserverBlock);
                }

                if (!responseFrame.HasFailed)
                {
                    result.ReadReplyData(port, context, this, payload, responseFrame);
                    Thread.Sleep(50);
                }
            }

            if (responseFrame.HasFailed)
            {
                if (responseFrame.IsChecksumCorrect)
                {
                    commandObserverBlock.AddEntry(CommandObserverEntryType.CommandFailed,
                        "Timeout");
                }
                else if (!responseFrame.IsChecksumCorrect)
                {
                    commandObserverBlock.AddEntry(CommandObserverEntryType.CommandFailed,
                        "Invalid Checksum");
                }
            }
            else
            {
                result.OnCommandSucceeded();
            }

            CommandObserver.Default?.OnObserved(commandObserverBlock);

            return result;
        }
    }
}

/// <summary>
///     Class describing a command that does not use a payload.
/// </summary>
/// <typeparam name="TResponseType">
///     The type of the command response class.
/// </typeparam>
/// <typeparam name="TCommandHeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
/// <typeparam name="TResponseHeaderType">
///     The type of the response header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public class Command<TResponseType, TCommandHeaderType, TResponseHeaderType>
    : Command<VoidCommandPayload, TResponseType, TCommandHeaderType, TResponseHeaderType>
    where TResponseType : ICommandResponse<TCommandHeaderType, TResponseHeaderType>, new()
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="Command{TResponseType, TCommandHeaderType, TResponseHeaderType}"/> class.
    /// </summary>
    public Command(TCommandHeaderType header)
        : base(header)
    {
    }

    /// <summary>
    ///     Executes a command on a CCTalk peripheral device that does not use payload information.
    /// </summary>
    /// <param name="context">
    ///     A <see cref="ICommandContext"/> specifying the tcc port and target device.
    /// </param>
    /// <returns>
    ///     An instance of the <see cref="TResponseType"/> response type class.
    /// </returns>
    public TResponseType Execute(ICommandContext context)
    {
        return this.Execute(context, VoidCommandPayload.Instance);
    }
}

/// <summary>
///     Command payload type which does not need any payload information.
/// </summary>
public class VoidCommandPayload : ICommandPayload
{
    /// <summary>
    ///     The single instance of the <see cref="VoidCommandPayload"/> class.
    /// </summary>
    public static readonly VoidCommandPayload Instance = new VoidCommandPayload();

    /// <summary>
    ///     Returns the payload bytes.
    /// </summary>
    /// <returns>
    ///     A byte array containing the bytes to send.
    /// </returns>
    public byte[] AsBytes()
    {
        return System.Array.Empty<byte>();
    }
}

/// <summary>
///     Command response type which does not have any special response values.
/// </summary>
/// <typeparam name="TCommandHeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public class VoidCommandResponse<TCommandHeaderType> : ICommandResponse<TCommandHeaderType, TCommandHeaderType>
{
    /// <summary>
    ///     The single instance of the <see cref="VoidCommandResponse{TCommandHeaderType}"/> class.
    /// </summary>
    public static readonly VoidCommandResponse<TCommandHeaderType> Instance = new VoidCommandResponse<TCommandHeaderType>();

    /// <summary>
    ///     The <see cref="CommandObserverBlock"/> to use.
    /// </summary>
    public CommandObserverBlock CommandObserverBlock { get; set; }

    /// <summary>
    ///     This method will be invoked when the command has been confirmed as successful
    ///     (has received a response which indicates a success).
    /// </summary>
    public void OnCommandSucceeded()
    {
        this.CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded);
    }

    /// <summary>
    ///     Callback used to read and parse the response bytes.
    /// </summary>
    /// <param name="port">
    ///     The <see cref="LockedSerialPort"/> being used for the response.
    /// </param>
    /// <param name="context">
    ///     A <see cref="ICommandContext"/> used to identify the communication channel.
    /// </param>
    /// <param name="command">
    ///     A <see cref="CommandBase{THeaderType}"/> instance describing the command being executed.
    /// </param>
    /// <param name="payload">
    ///     A <see cref="ICommandPayload"/> containing the payload which was sent to the device.
    /// </param>
    /// <param name="responseFrame">
    ///     A <see cref="ResponseFrame{THeaderType}"/> instance describing the response frame.
    /// </param>
    public void ReadReplyData(
        LockedSerialPort port,
        ICommandContext context,
        CommandBase<TCommandHeaderType> command,
        ICommandPayload payload,
        ResponseFrame<TCommandHeaderType> responseFrame)
    {
        //	No special response values associated with the command.
    }
}
