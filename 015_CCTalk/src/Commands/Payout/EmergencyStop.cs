/*
 * Sends the payout emergency-stop command and returns the single byte the device reports as coins
 * still to pay out. One shared Command instance is built once and reused by every call. The nested
 * Response reads that byte from the first data byte of the reply frame, then logs it to the
 * command observer once the command succeeds.
 */
namespace CCTalk.Commands.Payout
{
    public static class EmergencyStop
    {
        private static readonly Command<
            Response, Header, Header
        > command = new Command<Response, Header, Header>(Header.EmergencyStop);

        public static byte Execute(ICommandContext commandContext)
        {
            var response = command.Execute(commandContext);
            return response.PayoutCoinsRemaining;
        }

        public class Response : FrameCommandResponse<Header>
        {
            public byte PayoutCoinsRemaining;

            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded,
                    $"PayoutCoinsRemaining: {PayoutCoinsRemaining}");
            }

            protected override void OnResponseReceived(
                LockedSerialPort port,
                ICommandContext context,
                CommandBase<Header> command,
                ICommandPayload payload,
                ResponseFrame<Header> responseFrame
            )
            {
                PayoutCoinsRemaining = responseFrame.Data[0];
            }
        }
    }
}
