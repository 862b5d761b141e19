/*
 * Sends the manufacturer-ID request through one shared command instance and returns the response's
 * string result without checking whether a reply arrived.
 */
namespace CCTalk.Commands.Core
{
    public static class RequestManufacturerId
    {
        public static string Execute(ICommandContext commandContext) => command.Execute(commandContext).Result;

        private static readonly Command<StringCommandResponse<Header>, Header, Header> command = new Command<StringCommandResponse<Header>, Header, Header>(Header.RequestManufacturerID);
    }
}
