/*
 * Decodes a reply frame's first data byte as a boolean and, on success, logs that value in the
 * command's observer block. The one-parameter variant fixes the response header type to
 * Commands.Header.
 */
namespace CCTalk
{
    public class BoolCommandResponse<TCommandHeaderType, TResponseHeaderType> :
        FrameCommandResponse<TCommandHeaderType, TResponseHeaderType>
    {
        public bool Result { get; private set; }

        protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command,
            ICommandPayload payload, ResponseFrame<TResponseHeaderType> responseFrame)
        {
            // Any nonzero byte counts as true, so 0x02 gives true as well. An empty Data array
            // throws IndexOutOfRangeException here.
            Result = responseFrame.Data[0] != 0;
        }

        public override void OnCommandSucceeded()
        {
            CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Result.ToString());
        }
    }

    public class BoolCommandResponse<TCommandHeaderType> :
        BoolCommandResponse<TCommandHeaderType, Commands.Header>
    {
    }
}
