/*
 * Asks the device for its option flags and returns the first data byte of the reply; the nested
 * response parses that byte and logs it when the command succeeds.
 */
using System;

namespace CCTalk.Commands.Core
{
    public static class RequestOptionFlag
    {
        public static byte Execute(ICommandContext commandContext) => command.Execute(commandContext).Flags;
        
        private static readonly Command<Response, Header, Header> command = new Command<Response, Header, Header>(Header.RequestOptionFlags);
        
        public class Response : FrameCommandResponse<Header>
        {
            public byte Flags;
            
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Flags.ToString());
            
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // An empty data section leaves Flags at its default of 0, so Execute then returns
                // 0.
                if (responseFrame.Length > 0)
                    Flags = responseFrame.Data[0];
            }
        }
    }
}
