/*
 * Sends a 16-bit flag word to a coin acceptor as its inhibit status through a shared command. The
 * reply is not examined and nothing is returned.
 */
namespace CCTalk.Commands.CoinAcceptor
{
  public static class ModifyInhibitStatus
  {
    private static readonly Command<UShortCommandPayload, FrameCommandResponse<Header>, Header, Header> command = new Command<UShortCommandPayload, FrameCommandResponse<Header>, Header, Header>(Header.ModifyInhibitStatus);

    public static void Execute(ushort flags, ICommandContext commandContext)
    {
      command.Execute(commandContext, new UShortCommandPayload { Value = flags });
    }
  }
}
