/*
 * Sends the build-code request through one shared, statically built command and returns the string
 * result from the response without checking whether a reply arrived.
 */
namespace CCTalk.Commands.Core
{
    public static class RequestBuildCode
    {
        public static string Execute(ICommandContext commandContext) => command.Execute(commandContext).Result;

        private static readonly Command<StringCommandResponse<Header>, Header, Header> command = new Command<StringCommandResponse<Header>, Header, Header>(Header.RequestBuildCode);
    }
}
