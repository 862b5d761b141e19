/*
 * Asks a smart hopper how many notes it holds for one money value and returns that count as a
 * short.
 */
using System;

namespace CCTalk.Commands.SmartHopper
{
    public static class GetNoteAmount
    {
        public static short Execute(MoneyInfoBase money, ICommandContext commandContext) => command.Execute(commandContext, new MoneyPayload(money)).Amount;

        private static readonly Command<MoneyPayload, Response, SmartHopperCommandHeader, Header> command = new Command<MoneyPayload, Response, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.GetNoteAmount);
        
        public class Response : FrameCommandResponse<SmartHopperCommandHeader>
        {
            public short Amount;
            
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, $"Amount: {Amount}");

            /// <summary>
            /// Reads the first two data bytes in host byte order; on a little-endian host, bytes 5
            /// and 0 give 5. Fewer than two data bytes make BitConverter throw.
            /// </summary>
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<SmartHopperCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame) => Amount = BitConverter.ToInt16(responseFrame.Data, 0); 
        }
    }
}
