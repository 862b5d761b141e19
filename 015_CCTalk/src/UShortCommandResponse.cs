/*
 * Decodes the first two data bytes of a reply frame as an unsigned 16-bit value and logs it on
 * success. The one-parameter variant fixes the response header type to Commands.Header.
 */
using System;

namespace CCTalk
{
    public class UShortCommandResponse<TCommandHeaderType, TResponseHeaderType> :
        FrameCommandResponse<TCommandHeaderType, TResponseHeaderType>
    {
        public ushort Result { get; private set; }

        protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context,
            CommandBase<TCommandHeaderType> command,
            ICommandPayload payload, ResponseFrame<TResponseHeaderType> responseFrame)
        {
            // This uses the machine's byte order: data {0x10, 0x02} gives 0x0210, which is 528, on
            // little-endian hardware. Fewer than two bytes throws.
            Result = BitConverter.ToUInt16(responseFrame.Data, 0);
        }

        public override void OnCommandSucceeded()
        {
            CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Result.ToString());
        }
    }

    public class UShortCommandResponse<TCommandHeaderType> :
        UShortCommandResponse<TCommandHeaderType, Commands.Header>
    {
    }
}
