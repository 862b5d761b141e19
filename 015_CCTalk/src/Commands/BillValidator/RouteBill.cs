/*
 * Sends a one-byte routing instruction, one of the RouteType values, to a bill validator and
 * reports whether any reply came back.
 */
namespace CCTalk.Commands.BillValidator
{
  public static class RouteBill
  {
    public enum RouteType : byte
    {
      ReturnBill = 0,

      SendToCashboxOrStacker = 1,

      /// <summary>
      /// This value asks for more escrow time instead of moving the bill.
      /// </summary>
      ExtendEscrowTimeout = 0xFF
    }

    public class Payload : ICommandPayload
    {
      public RouteType RouteType;

      public byte[] AsBytes()
      {
        return new[] { (byte)RouteType };
      }
    }

    private static readonly Command<Payload, FrameCommandResponse<Header>, Header, Header> command = new Command<Payload, FrameCommandResponse<Header>, Header, Header>(Header.RouteBill);

    public static bool Execute(RouteType routeType, ICommandContext commandContext)
    {
      FrameCommandResponse<Header> response = command.Execute(commandContext,
                                                              new Payload
                                                              {
                                                                RouteType = routeType
                                                              });

      // The reply's header is not checked, so any reply, Ack or not, counts as success.
      return response.ReceivedResponse;
    }
  }
}
