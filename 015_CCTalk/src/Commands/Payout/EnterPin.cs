/*
 * Sends four PIN bytes to a payout device and reports whether the device accepted them. Execute
 * packs the bytes into a CommandPayload and runs the shared Command with it. The Response reads no
 * data bytes: Success is true only when the reply header is Ack, so any other header gives false.
 */
namespace CCTalk.Commands.Payout
{
    public static class EnterPin
    {
        private static readonly Command<
            CommandPayload,
            Response,
            Header,
            Header
        > command = new Command<CommandPayload, Response, Header, Header>(Header.EnterPin);

        public static bool Execute(
            byte pin1,
            byte pin2,
            byte pin3,
            byte pin4,
            ICommandContext commandContext
        )
        {
            var payload = new CommandPayload
            {
                Pin1 = pin1,
                Pin2 = pin2,
                Pin3 = pin3,
                Pin4 = pin4
            };

            var response = command.Execute(commandContext, payload);
            return response.Success;
        }

        public class CommandPayload : ICommandPayload
        {
            public byte Pin1;
            public byte Pin2;
            public byte Pin3;
            public byte Pin4;

            public byte[] AsBytes()
            {
                // The data bytes follow field order, so pins 1, 2, 3, 4 go out as the bytes 1, 2,
                // 3, 4.
                return new[]
                {
                    Pin1,
                    Pin2,
                    Pin3,
                    Pin4
                };
            }
        }

        public class Response : FrameCommandResponse<Header>
        {
            public bool Success;

            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, $"Success: {Success}");
            }

            protected override void OnResponseReceived(
                LockedSerialPort port,
                ICommandContext context,
                CommandBase<Header> command,
                ICommandPayload payload,
                ResponseFrame<Header> responseFrame
            )
            {
                // Only the reply header is checked; a Nak or any other header leaves Success
                // false.
                Success = Header == Header.Ack;
            }
        }
    }
}
