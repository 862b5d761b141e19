/*
 * Sends the reset command and discards the response, so callers get no sign of whether the device
 * replied.
 */
namespace CCTalk.Commands.CorePlus
{
    public static class ResetDevice
    {
        public static void Execute(ICommandContext commandContext) => command.Execute(commandContext);
        
        private static readonly Command<FrameCommandResponse<Header>, Header, Header> command = new Command<FrameCommandResponse<Header>, Header, Header>(Header.ResetDevice);
    }
}
