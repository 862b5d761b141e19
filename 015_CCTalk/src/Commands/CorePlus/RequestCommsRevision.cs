/*
 * Requests the communications revision and returns it as three bytes: level, major and minor, read
 * in that order from the reply data. The nested response builds the result object, and its text
 * form joins the three numbers with dots for the success log.
 */
namespace CCTalk.Commands.CorePlus
{
    public static class RequestCommsRevision
    {
        public static Result Execute(ICommandContext commandContext) => command.Execute(commandContext).Result;
        
        private static readonly Command<Response, Header, Header> command = new Command<Response, Header, Header>(Header.RequestCommsRevision);
        
        public class Result
        {
            public byte CCTalkLevel;
            public byte Major;
            public byte Minor;
        }
        
        public class Response : FrameCommandResponse<Header>
        {
            public Result Result;
            
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, ToString());
            
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // Needs at least three data bytes, or the indexing throws. Example: data 4, 2, 3
                // gives level 4, major 2, minor 3, shown as 4.2.3.
                Result = new Result
                {
                    CCTalkLevel = responseFrame.Data[0],
                    Major = responseFrame.Data[1],
                    Minor = responseFrame.Data[2]
                };
            }

            /// <summary>
            /// Returns an empty string when no reply was received.
            /// </summary>
            public override string ToString() => ReceivedResponse ? $"{Result.CCTalkLevel}.{Result.Major}.{Result.Minor}" : "";
        }
    }
}
