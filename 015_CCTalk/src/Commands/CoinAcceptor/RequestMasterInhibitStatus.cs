/*
 * Reads a coin acceptor's master inhibit status as a boolean through a shared command with no
 * payload and returns its Result.
 */
namespace CCTalk.Commands.CoinAcceptor
{
  public static class RequestMasterInhibitStatus
  {
    private static readonly Command<BoolCommandResponse<Header>, Header, Header> command = new Command<BoolCommandResponse<Header>, Header, Header>(Header.RequestMasterInhibitStatus);

    public static bool Execute(ICommandContext commandContext)
    {
      return command.Execute(commandContext).Result;
    }
  }
}
