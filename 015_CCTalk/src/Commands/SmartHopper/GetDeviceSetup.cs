/*
 * Reads a smart hopper's configured denominations: the reply starts with a count byte followed by
 * fixed seven-byte records, each parsed into a value and a country code. Execute returns the
 * parsed array, which stays empty until a reply is parsed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CCTalk.Commands.SmartHopper
{
    public static class GetDeviceSetup
    {
        public static MoneyInfoBase[] Execute(ICommandContext commandContext) => command.Execute(commandContext).Money;
        
        private static readonly Command<Response, SmartHopperCommandHeader, Header> command = new Command<Response, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.GetDeviceSetup);
        
        public class Response : FrameCommandResponse<SmartHopperCommandHeader>
        {
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, string.Join("; ", Money.Select(m => m.ToString())));

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<SmartHopperCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // The count comes from the device; if it claims more records than the data holds,
                // Array.Copy throws.
                var count = responseFrame.Data[0];
                
                var integerBuffer = new byte[4];
                var countryCodeBuffer = new byte[3];

                var result = new List<MoneyInfoBase>();

                // Example: a count of 2 reads record 0 from bytes 1 to 7 and record 1 from bytes 8
                // to 14; both buffers are fully overwritten on each pass.
                for (int i = 0; i < count; i++)
                {
                    Array.Copy(responseFrame.Data, 1 + 7 * i, integerBuffer, 0, 4);
                    Array.Copy(responseFrame.Data, 1 + 7 * i + 4, countryCodeBuffer, 0, 3);

                    // The first four bytes are read in host byte order, and the last three ASCII
                    // bytes become the country code.
                    var val = BitConverter.ToInt32(integerBuffer, 0);
                    var ccode = System.Text.Encoding.ASCII.GetString(countryCodeBuffer);

                    result.Add(new MoneyInfoBase
                    {
                        CountryCode = ccode,
                        Value = val
                    });
                }

                Money = result.ToArray();
            }

            /// <summary>
            /// Starting empty lets the success log join an empty list instead of failing on null.
            /// </summary>
            public MoneyInfoBase[] Money = Array.Empty<MoneyInfoBase>();
        }
    }
}
