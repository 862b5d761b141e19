/*
 * Base handler for single-frame replies. ReadReplyData records whether the frame arrived intact
 * and, if it did, stores its header and calls OnResponseReceived, which subclasses override to
 * decode the data. OnCommandSucceeded adds a success entry to CommandObserverBlock, so that block
 * must be assigned before it is called.
 */
using CCTalk.Commands;

namespace CCTalk
{
    public class FrameCommandResponse<TCommandHeaderType, TResponseHeaderType> :
        ICommandResponse<TCommandHeaderType, TResponseHeaderType>
    {
        public CommandObserverBlock CommandObserverBlock { get; set; }

        public bool ReceivedResponse { get; private set; }

        public TResponseHeaderType Header { get; private set; }

        public void ReadReplyData(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command, ICommandPayload payload,
            ResponseFrame<TResponseHeaderType> responseFrame)
        {
            // If the frame failed, the header keeps its previous value and no decoding runs, so
            // subclass results stay at their defaults.
            ReceivedResponse = !responseFrame.HasFailed;
            if (ReceivedResponse)
            {
                Header = responseFrame.Header;
                OnResponseReceived(port, context, command, payload, responseFrame);
            }
        }

        protected virtual void OnResponseReceived(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command, ICommandPayload payload,
            ResponseFrame<TResponseHeaderType> responseFrame)
        {
        }

        public virtual void OnCommandSucceeded()
        {
            CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded);
        }
    }

    /// <summary>
    /// This variant fixes the response header type to Header.
    /// </summary>
    public class FrameCommandResponse<TCommandHeaderType> : FrameCommandResponse<TCommandHeaderType, Header>
    {
    }
}
