/*
 * Contract for command responses: ReadReplyData receives the port, context, command, payload and
 * reply frame, and OnCommandSucceeded adds entries to CommandObserverBlock.
 */
namespace CCTalk
{
  public interface ICommandResponse<TCommandHeaderType, TResponseHeaderType>
  {
    CommandObserverBlock CommandObserverBlock { get; set; }

    void OnCommandSucceeded();

    void ReadReplyData(LockedSerialPort port,
                       ICommandContext context,
                       CommandBase<TCommandHeaderType> command,
                       ICommandPayload payload,
                       ResponseFrame<TResponseHeaderType> responseFrame);
  }
}
