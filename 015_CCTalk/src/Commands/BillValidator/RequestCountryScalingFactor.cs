/*
 * Asks a bill validator for the scaling factor of a country code and turns the reply into a
 * decimal. The payload is the country code in ASCII. The response reads a little-endian 16-bit
 * factor and an optional count of decimal places, and Execute returns the result, which is 1 when
 * no factor was parsed.
 */
using System.Globalization;
using System.Text;

namespace CCTalk.Commands.BillValidator
{
  public static class RequestCountryScalingFactor
  {
    public class Response : FrameCommandResponse<Header>
    {
      /// <summary>
      /// Defaults to one, which is returned if OnResponseReceived never sets it.
      /// </summary>
      public decimal ScalingFactor = decimal.One;

      public override void OnCommandSucceeded()
      {
        CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, ScalingFactor.ToString());
      }

      protected override void OnResponseReceived(LockedSerialPort port,
                                                 ICommandContext context,
                                                 CommandBase<Header> command,
                                                 ICommandPayload payload,
                                                 ResponseFrame<Header> responseFrame)
      {
        byte decimalPlaces = 0;
        ushort scaleFactor = 1;
        // A one-byte reply is the factor itself. With two or more bytes, byte 0 is the low half
        // and byte 1 the high half: 0xF4, 0x01 gives 244 + 256 = 500.
        if (responseFrame.Length == 1)
        {
          scaleFactor = responseFrame.Data[0];
        }
        else if (responseFrame.Length >= 2)
        {
          scaleFactor = (ushort)(responseFrame.Data[0] + 256 * responseFrame.Data[1]);
        }

        if (responseFrame.Length > 2)
        {
          // The third byte, when present, gives how many of the factor's digits lie after the
          // decimal point.
          decimalPlaces = responseFrame.Data[2];
        }

        if (decimalPlaces > 0)
        {
          // Inserting a point into the digit string keeps the result exact. Factor 5 with 2 places
          // pads to 005 and becomes 0.05; factor 500 with 2 places gives 5.00.
          string s = scaleFactor.ToString(CultureInfo.InvariantCulture).PadLeft(decimalPlaces + 1, '0');
          s = s.Insert(s.Length - decimalPlaces, ".");
          ScalingFactor = decimal.Parse(s, CultureInfo.InvariantCulture);
        }
        else
        {
          ScalingFactor = scaleFactor;
        }
      }
    }

    public class Payload : ICommandPayload
    {
      public string CountryCode;

      public byte[] AsBytes()
      {
        return Encoding.ASCII.GetBytes(CountryCode);
      }
    }

    private static readonly Command<Payload, Response, Header, Header> command = new Command<Payload, Response, Header, Header>(Header.RequestCountryScalingFactor);

    public static decimal Execute(string countryCode, ICommandContext commandContext)
    {
      return command.Execute(commandContext,
                             new Payload
                             {
                               CountryCode = countryCode
                             }).ScalingFactor;
    }
  }
}
