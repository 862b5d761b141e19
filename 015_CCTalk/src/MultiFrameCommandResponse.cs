/*
 * Handles replies spread over several frames. It keeps the first intact frame and reads further
 * frames from the same port until one fails, then hands all intact frames to OnResponseReceived
 * for subclasses to decode. Unlike the single-frame handler, it does not store a header.
 */
using System.Collections.Generic;
using System.Linq;

namespace CCTalk
{
    public class MultiFrameCommandResponse<TCommandHeaderType, TResponseHeaderType> :
        ICommandResponse<TCommandHeaderType, TResponseHeaderType>
    {
        public bool ReceivedResponse { get; protected set; }

        public CommandObserverBlock CommandObserverBlock { get; set; }

        public void ReadReplyData(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command, ICommandPayload payload,
            ResponseFrame<TResponseHeaderType> responseFrame)
        {
            var responseFrames = new List<ResponseFrame<TResponseHeaderType>>();
            // A failed frame ends collection. For example, three good frames followed by a failing
            // read give an array of three frames.
            while (!responseFrame.HasFailed)
            {
                responseFrames.Add(responseFrame);
                responseFrame = new ResponseFrame<TResponseHeaderType>(1, port, context.ChecksumType,
                    context.EncryptionKey, CommandObserverBlock);
            }

            // If even the first frame failed, no frames are kept, ReceivedResponse is false and no
            // decoding runs.
            ReceivedResponse = responseFrames.Any();
            if (ReceivedResponse)
            {
                OnResponseReceived(port, context, command, payload, responseFrames.ToArray());
            }
        }

        protected virtual void OnResponseReceived(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command, ICommandPayload payload,
            ResponseFrame<TResponseHeaderType>[] responseFrames)
        {
        }

        public virtual void OnCommandSucceeded()
        {
            CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded);
        }
    }

    public class MultiFrameCommandResponse<TCommandHeaderType> :
        MultiFrameCommandResponse<TCommandHeaderType, Commands.Header>
    {
    }
}
