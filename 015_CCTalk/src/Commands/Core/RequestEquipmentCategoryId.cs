/*
 * Sends the equipment-category request through a shared static command and returns its string
 * result, or null when no reply arrived.
 */
namespace CCTalk.Commands.Core
{
    public static class RequestEquipmentCategoryId
    {
        public static string Execute(ICommandContext commandContext)
        {
            var response = command.Execute(commandContext);
            // Returning null lets a caller tell a silent device apart from one that answered.
            return response.ReceivedResponse ? response.Result : null;
        }

        private static readonly Command<StringCommandResponse<Header>, Header, Header> command = new Command<StringCommandResponse<Header>, Header, Header>(Header.RequestEquipmentCategoryID);
    }
}
