/*
 * Asks a hopper to pay out a number of coins, sending the caller's secure bytes followed by the
 * count. The response records the event counter and whether the header was anything but Nak;
 * Execute returns true only when a reply arrived and it was not Nak.
 */
using System.Linq;

namespace CCTalk.Commands.Payout
{
    public static class DispenseHopperCoins
    {
        public static bool Execute(byte[] secureData, byte numberOfCoins, ICommandContext commandContext)
        {
            var response = command.Execute(commandContext, new CommandPayload {SecureData = secureData, NumberOfCoins = numberOfCoins});
            return response.ReceivedResponse && response.Success;
        }
        
        private static readonly Command<CommandPayload, Response, Header, Header> command = new Command<CommandPayload, Response, Header, Header>(Header.DispenseHopperCoins);
        
        public class CommandPayload : ICommandPayload
        {
            public byte[] SecureData;
            public byte NumberOfCoins;

            /// <summary>
            /// Example: four secure bytes and 10 coins give five bytes ending in 10; Concat throws
            /// if SecureData is null.
            /// </summary>
            public byte[] AsBytes() => SecureData.Concat(new[] {NumberOfCoins}).ToArray();
        }
        
        public class Response : FrameCommandResponse<Header>
        {
            public byte EventCounter;
            public bool Success;
            
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, $"EventCounter: {EventCounter} Success: {Success}");
            
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // Any header other than Nak, including an unexpected one, counts as success.
                Success = Header != CCTalk.Commands.Header.Nak;
                // Without data, EventCounter stays 0.
                if (responseFrame.Length > 0)
                    EventCounter = responseFrame.Data[0];
            }
        }
    }
}
