/*
 * Sends one boolean to a coin acceptor as its master inhibit status through a shared command. The
 * reply is ignored, so the caller never learns of a failure.
 */
namespace CCTalk.Commands.CoinAcceptor
{
  public static class ModifyMasterInhibitStatus
  {
    private static readonly Command<BoolCommandPayload, FrameCommandResponse<Header>, Header, Header> command = new Command<BoolCommandPayload, FrameCommandResponse<Header>, Header, Header>(Header.ModifyMasterInhibitStatus);

    public static void Execute(bool status, ICommandContext commandContext)
    {
      command.Execute(commandContext, new BoolCommandPayload { Value = status });
    }
  }
}
