/*
 * Requests a cipher key and returns the reply's data bytes as that key, logging them as text when
 * the command succeeds.
 */
namespace CCTalk.Commands.Payout
{
    public static class RequestCipherKey
    {
        public static byte[] Execute(ICommandContext commandContext) => command.Execute(commandContext).Key;
        
        private static readonly Command<Response, Header, Header> command = new Command<Response, Header, Header>(Header.RequestCipherKey);
        
        public class Response : FrameCommandResponse<Header>
        {
            public byte[] Key;

            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Frame.ByteArrayToString(Key));

            /// <summary>
            /// The key is whatever data the reply carried; its length is not checked.
            /// </summary>
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame) => Key = responseFrame.Data;
        }
    }
}
