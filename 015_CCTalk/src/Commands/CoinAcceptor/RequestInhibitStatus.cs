/*
 * Reads a coin acceptor's 16-bit inhibit status through a shared command with no payload and
 * returns the response's Result.
 */
namespace CCTalk.Commands.CoinAcceptor
{
  public static class RequestInhibitStatus
  {
  
    private static readonly Command < UShortCommandResponse<Header>, Header, Header> command = new Command < UShortCommandResponse<Header>, Header, Header>(Header.RequestInhibitStatus);

    public static ushort Execute(ICommandContext commandContext)
    {
      return command.Execute(commandContext).Result;
    }
  }
}
