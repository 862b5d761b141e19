/*
 * Sends the ModifyBillId command to a bill validator and reports whether the device acknowledged
 * it. The payload is a note position followed by the note's ASCII identifier. One shared Command
 * instance carries the header, and Execute builds a fresh payload for each call.
 */
using System.Linq;
using System.Text;

namespace CCTalk.Commands.BillValidator
{
  public static class ModifyBillId
  {
    public class CommandPayload : ICommandPayload
    {
      public byte NotePosition;

      public NoteInfo NoteInfo;

      public byte[] AsBytes()
      {
        // The payload is the single position byte followed by the ASCII bytes of NoteInfo.NoteId,
        // in that order.
        return new[] { NotePosition }.Concat(Encoding.ASCII.GetBytes(NoteInfo.NoteId)).ToArray();
      }
    }

    private static readonly Command<CommandPayload, FrameCommandResponse<Header>, Header, Header> command = new Command<CommandPayload, FrameCommandResponse<Header>, Header, Header>(Header.ModifyBillId);

    public static bool Execute(byte notePosition, NoteInfo noteInfo, ICommandContext commandContext)
    {
      FrameCommandResponse<Header> response = command.Execute(commandContext,
                                                              new CommandPayload
                                                              {
                                                                NotePosition = notePosition,
                                                                NoteInfo = noteInfo
                                                              });
      // A reply alone is not enough. The result is false unless the reply header equals Ack, so
      // the caller cannot tell a missing reply from a non-Ack one.
      return response.ReceivedResponse && response.Header == Header.Ack;
    }
  }
}
