/*
 * Asks a bill validator for the identity of the note at a given position and parses the reply into
 * a NoteInfo. Execute sends the position as a one-byte payload and returns the parsed NoteInfo.
 * That value stays null when the first data byte is zero or the text fails to parse.
 */
using System.Text;

namespace CCTalk.Commands.BillValidator
{
  public static class RequestBillId
  {
    public class Response : FrameCommandResponse<Header>
    {
      public NoteInfo NoteInfo;

      protected override void OnResponseReceived(LockedSerialPort port,
                                                 ICommandContext context,
                                                 CommandBase<Header> command,
                                                 ICommandPayload payload,
                                                 ResponseFrame<Header> responseFrame)
      {
        // A zero first byte is treated as carrying no identity, so NoteInfo remains null.
        if (responseFrame.Data[0] == 0)
        {
          // unspecified error
          return;
        }

        // The reply is read as fixed ASCII fields: two characters of country code, four of value,
        // then one of issue code. For example, a value field of 0020 parses to 20.
        string countryCode = Encoding.ASCII.GetString(responseFrame.Data, 0, 2);
        string denominator = Encoding.ASCII.GetString(responseFrame.Data, 2, 4);
        string issueCode = Encoding.ASCII.GetString(responseFrame.Data, 6, 1);

        // A value field that is not an integer makes int.Parse throw. The exception is swallowed,
        // so NoteInfo stays null and the command does not fail.
        try
        {
          NoteInfo = new NoteInfo
                     {
                       CountryCode = countryCode,
                       Value = int.Parse(denominator),
                       IssueCode = issueCode
                     };
        }
        catch
        {
          /* ignored */
        }
      }

      public override void OnCommandSucceeded()
      {
        // Logs the note, or <no data> when parsing produced nothing.
        CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, NoteInfo?.ToString() ?? "<no data>");
      }
    }

    public class Payload : ICommandPayload
    {
      public byte NotePosition;

      public byte[] AsBytes()
      {
        return new[] { NotePosition };
      }
    }

    private static readonly Command<Payload, Response, Header, Header> command = new Command<Payload, Response, Header, Header>(Header.RequestBillId);

    public static NoteInfo Execute(byte notePosition, ICommandContext commandContext)
    {
      return command.Execute(commandContext,
                             new Payload
                             {
                               NotePosition = notePosition
                             }).NoteInfo;
    }
  }
}
