/*
 * Polls the device and reports whether it answered with an Ack header.
 */
namespace CCTalk.Commands.Core
{
    public static class SimplePoll
    {
        public static bool Execute(ICommandContext commandContext)
        {
            var response = command.Execute(commandContext);
            // Both checks are needed: a missing reply and a reply with any other header each give
            // false.
            return response.ReceivedResponse && response.Header == Header.Ack;
        }
        
        private static readonly Command<FrameCommandResponse<Header>, Header, Header> command = new Command<FrameCommandResponse<Header>, Header, Header>(Header.SimplePoll);
    }
}
