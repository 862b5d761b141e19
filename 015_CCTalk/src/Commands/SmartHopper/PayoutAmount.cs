/*
 * Requests a smart-hopper payout of a given money value and returns true whenever any reply
 * arrived, without checking the reply header for Ack or Nak.
 */
namespace CCTalk.Commands.SmartHopper
{
    public static class PayoutAmount
    {
        public static bool Execute(MoneyInfoBase money, ICommandContext commandContext) => command.Execute(commandContext, new MoneyPayload(money)).ReceivedResponse;

        private static readonly Command<MoneyPayload, FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, CCTalk.Commands.Header> command = new Command<MoneyPayload, CCTalk.FrameCommandResponse<SmartHopperCommandHeader>, SmartHopperCommandHeader, CCTalk.Commands.Header>(SmartHopperCommandHeader.PayoutAmount);
    }
}
