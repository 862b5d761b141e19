/*
 * Sends the software-revision request through a shared static command and returns the response's
 * string result as it stands.
 */
namespace CCTalk.Commands.CorePlus
{
    public static class RequestSoftwareRevision
    {
        public static string Execute(ICommandContext commandContext) => command.Execute(commandContext).Result;

        private static readonly Command<StringCommandResponse<Header>, Header, Header> command = new Command<StringCommandResponse<Header>, Header, Header>(Header.RequestSoftwareRevision);
    }
}
