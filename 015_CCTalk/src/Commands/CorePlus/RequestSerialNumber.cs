/*
 * Requests the device serial number and returns it as an unsigned integer, or 0 when no reply
 * came; the nested response widens the reply bytes to four and converts them.
 */
using System;

namespace CCTalk.Commands.CorePlus
{
    public static class RequestSerialNumber
    {
        public static uint Execute(ICommandContext commandContext)
        {
            var response = command.Execute(commandContext);
            return response.ReceivedResponse ? response.SerialNumber : 0;
        }
        
        private static readonly Command<Response, Header, Header> command = new Command<Response, Header, Header>(Header.RequestSerialNumber);

        public class Response : FrameCommandResponse<Header>
        {
            public uint SerialNumber;
            
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, SerialNumber.ToString());
            
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                byte[] data = (byte[])responseFrame.Data.Clone();

                // Serial number is 3 bytes, pad it to 4.
                Array.Resize(ref data, 4);
                
                // BitConverter uses the host byte order; on a little-endian host, data 0x01 0x02
                // 0x03 padded with 0x00 gives 0x00030201, which is 197121.
                SerialNumber = BitConverter.ToUInt32(data, 0);
            }
        }
    }
}
