/*
 * Asks a smart hopper to pay out a list of denominations and returns the device's status code. The
 * payload writes a count byte and then, for each entry, its amount followed by the money buffer.
 * The response maps the reply header and the first data byte to a status.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CCTalk.Commands.SmartHopper
{
    public static class PayByDenomination
    {
        public static Status Execute(Denomination[] denominations, ICommandContext commandContext)
        {
            return command.Execute(commandContext, new Payload{Denominations = denominations}).Status;
        }
        
        private static readonly Command<Payload, Response, SmartHopperCommandHeader, Header> command = new Command<Payload, Response, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.PayByDenomination);
        
        /// <summary>
        /// Values 0 to 8 come from the reply data; Unknown is only ever set locally.
        /// </summary>
        public enum Status
        {
            Unknown                 = -1,
            Ok                      = 0,
            NotEnoughValueInDevice  = 1,
            CannotPayExactAmount    = 2,
            DeviceBusy              = 3,
            DeviceDisabled          = 4,
            DeviceOpen              = 5,
            DeviceJam               = 6,
            CalibrationError        = 7,
            FraudDetected           = 8
        }
        
        public class Denomination
        {
            public short Amount;
            public MoneyInfoBase Money;
        }

        public class Response : FrameCommandResponse<SmartHopperCommandHeader>
        {
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, $"Status: {Status}");

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<SmartHopperCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // A zero header means success whatever the data holds; otherwise an empty reply
                // gives Unknown, and a first data byte of 6 gives DeviceJam.
                if ((byte) Header == 0)
                    Status = Status.Ok;
                else if (responseFrame.Length == 0)
                    Status = Status.Unknown;
                else
                    Status = (Status) responseFrame.Data[0];
            }

            /// <summary>
            /// Stays Unknown when no reply was parsed.
            /// </summary>
            public Status Status = Status.Unknown;
        }
        
        public class Payload : ICommandPayload
        {
            public Denomination[] Denominations;

            public byte[] AsBytes()
            {
                List<byte> result = new List<byte>();

                // The count is cast to a byte, so 256 entries would be written as 0.
                result.Add((byte) Denominations.Length);
                
                foreach (var entry in Denominations)
                {
                    // Each amount adds two bytes in host byte order, followed by however many
                    // bytes the money buffer holds.
                    result.AddRange(BitConverter.GetBytes(entry.Amount));
                    result.AddRange(entry.Money.GetBuffer());
                }

                return result.ToArray();
            }
        }
    }
}
