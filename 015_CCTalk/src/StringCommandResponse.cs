/*
 * Decodes a reply frame's data bytes as an ASCII string and logs it on success. The one-parameter
 * variant fixes the response header type to Commands.Header.
 */
using System.Text;

namespace CCTalk
{
    public class StringCommandResponse<TCommandHeaderType, TResponseHeaderType> :
        FrameCommandResponse<TCommandHeaderType, TResponseHeaderType>
    {
        public string Result { get; private set; }

        protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command, ICommandPayload payload,
            ResponseFrame<TResponseHeaderType> responseFrame)
        {
            Result = Encoding.ASCII.GetString(responseFrame.Data);
        }

        public override void OnCommandSucceeded()
        {
            // Result is null when nothing was decoded, which is logged as "<no data>". Empty data
            // gives an empty string, which renders as the bare entry type.
            CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Result ?? "<no data>");
        }
    }

    public class StringCommandResponse<TCommandHeaderType> : StringCommandResponse<TCommandHeaderType, Commands.Header>
    {
    }
}
