/*
 * Runs one shared command, built from Header.AddressRandom, against the broadcast context passed
 * in.
 */
namespace CCTalk.Commands.MultiDrop
{
    public static class AddressRandom
    {
        public static void Execute(BroadcastCommandContext context) => command.Execute(context);
        
        /// <summary>
        /// Created once when the class initializes and reused by every Execute call.
        /// </summary>
        private static readonly Command<MultiFrameCommandResponse<Header>, Header, Header> command = new Command<MultiFrameCommandResponse<Header>, Header, Header>(Header.AddressRandom);
    }
}
