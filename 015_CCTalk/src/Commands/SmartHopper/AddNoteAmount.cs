/*
 * Sends a money value, an amount and a country code to a smart hopper, and reports success only
 * when a reply arrived with an Ack header; a missing reply or any other header gives false.
 */
namespace CCTalk.Commands.SmartHopper
{
    public static class AddNoteAmount
    {
        public static bool Execute(MoneyInfoBase money, short amount, ICommandContext commandContext)
        {
            var response = command.Execute(commandContext, new MoneyAmountPayload(money, amount));
            return response.ReceivedResponse && response.Header == CCTalk.Commands.Header.Ack;
        }

        private static readonly Command<MoneyAmountPayload, FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, Header> command = new Command<MoneyAmountPayload, CCTalk.FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.AddNoteAmount);
    }
}
