/*
 * Tells a smart hopper to empty and returns true whenever a reply arrived, whether or not its
 * header was Ack.
 */
namespace CCTalk.Commands.SmartHopper
{
    public static class SmartEmpty
    {
        public static bool Execute(ICommandContext commandContext) => command.Execute(commandContext).ReceivedResponse;
        
        private static readonly Command<FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, Header> command = new Command<FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.Empty);
    }
}
