/*
 * Requests the hopper status and returns four counters read from the reply data; the nested
 * response builds the status object and logs it when the command succeeds.
 */
namespace CCTalk.Commands.Payout
{
    public static class RequestHopperStatus
    {
        public static Status Execute(ICommandContext commandContext) => command.Execute(commandContext).Status;
        
        private static readonly Command<Response, Header, Header> command = new Command<Response, Header, Header>(Header.RequestHopperStatus);
        
        public class Status
        {
            public byte EventCounter;
            public byte CoinsPaid;
            public byte PayoutCoinsRemaining;
            public byte CoinsUnpaid;
        }
        
        public class Response : FrameCommandResponse<Header>
        {
            public Status Status;
            
            /// <summary>
            /// Falls back to &lt;no data&gt; when Status was never set.
            /// </summary>
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Status?.ToString() ?? "<no data>");
            
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // The reply order differs from the field order: byte 1 is coins remaining, byte 2
                // coins paid and byte 3 coins unpaid. Fewer than four data bytes make the indexing
                // throw.
                Status = new Status
                {
                    EventCounter = responseFrame.Data[0],
                    PayoutCoinsRemaining = responseFrame.Data[1],
                    CoinsPaid = responseFrame.Data[2],
                    CoinsUnpaid = responseFrame.Data[3],
                };
            }
        }
    }
}
