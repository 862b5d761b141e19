/*
 * Polls a bill validator's buffered event queue and turns the reply into typed events, oldest
 * first. The caller keeps the last seen event counter and passes it by reference to Execute, which
 * places it in the Payload. The Response reads the device's latest counter from the first data
 * byte and works out how many events are new across the 1..255 wrap. It then decodes up to five
 * byte pairs, records any further events as Unknown error entries, and OnCommandSucceeded writes a
 * summary to the observer block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CCTalk.Devices;

namespace CCTalk.Commands.BillValidator
{
  public static class ReadBufferedBillEvents
  {
    /// <summary>
    /// Base event; EventCounter is the wrap-corrected number in 1..255 assigned to the event.
    /// </summary>
    public abstract class Event
    {
      public int EventCounter;

      public BillValidatorEventType EventType;

      public override string ToString()
      {
        return $"EventCounter: {EventCounter} EventType: {EventType}";
      }
    }

    public class ErrorEvent : Event
    {
      public BillValidatorEventCode ErrorCode = BillValidatorEventCode.Unknown;

      public override string ToString()
      {
        return $"{base.ToString()} ErrorCode: {ErrorCode} ";
      }
    }

    public class BillEvent : Event
    {
      public byte NotePosition;

      public byte SorterPath;

      public override string ToString()
      {
        return $"{base.ToString()} NotePosition: {NotePosition} SorterPath: {(SorterPath == 0 ? "NotSupported" : SorterPath.ToString())}";
      }
    }

    public class Payload : ICommandPayload
    {
      /// <summary>
      /// Last counter the caller saw, or -1 before any. AsBytes returns no bytes, so it is never
      /// sent; Response reads it back from the payload.
      /// </summary>
      public int EventCounter;

      public byte[] AsBytes()
      {
        return Array.Empty<byte>();
      }
    }

    public class Response : FrameCommandResponse<Header>
    {
      /// <summary>
      /// Counter after this poll: the device's latest value, or 0 when the device reports no
      /// events. Execute copies it back to the caller.
      /// </summary>
      public int EventCounter;

      /// <summary>
      /// Stays empty when the reply reports no events.
      /// </summary>
      public Event[] Events = Array.Empty<Event>();

      public override void OnCommandSucceeded()
      {
        CommandObserverBlock.IsRepeatingCommandBlock = true;

        StringBuilder entryMessage = new StringBuilder();
        if (Events.Length > 0)
        {
          entryMessage.AppendLine($"{Events.Length} new events:");
          // If more than five events exist, only the last five carry decoded data, so the
          // remainder are counted as lost.
          if (Events.Length > 5)
          {
            entryMessage.AppendLine($"\t\t{Events.Length - 5} lost events");
          }

          // When there are fewer than five events, Skip gets a negative count and returns every
          // element. Otherwise only the last five (the decoded ones) are listed.
          foreach (Event evt in Events.Skip(Events.Length - 5))
          {
            entryMessage.AppendLine($"\t\t{evt}");
          }
        }
        else
        {
          entryMessage.AppendLine("No new events.");
        }

        CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, entryMessage.ToString().TrimEnd());
      }

      protected override void OnResponseReceived(LockedSerialPort port,
                                                 ICommandContext context,
                                                 CommandBase<Header> command,
                                                 ICommandPayload payload,
                                                 ResponseFrame<Header> responseFrame)
      {
        // The previous counter comes from the payload, because the reply frame carries only the
        // new one.
        Payload query = (Payload)payload;
        EventCounter = query.EventCounter;

        List<Event> cheadEvents = new List<Event>();

        byte[] data = responseFrame.Data;
        byte latestEventCounter = data[0];

        // A latest counter of zero means the buffer is empty; the counter is reset to 0 so the
        // next poll measures from there.
        if (latestEventCounter == 0)
        {
          // no events
          EventCounter = 0;
          return;
        }

        int eventCountDelta;
        // With no prior counter, every event up to the latest counts as new. For example, latest
        // 12 gives 12 new events, of which 7 become lost entries.
        if (EventCounter == -1)
        {
          //not seen any events yet!
          EventCounter = latestEventCounter;
          eventCountDelta = latestEventCounter;
        }
        else
        {
          if (latestEventCounter >= EventCounter)
          {
            eventCountDelta = latestEventCounter - EventCounter;
          }
          else
          {
            // The counter runs 1..255 and skips 0 on wrap, so the distance adds 255: previous 250
            // and latest 3 give 3 + 255 - 250 = 8.
            eventCountDelta = latestEventCounter + 255 - EventCounter;
          }

          EventCounter = latestEventCounter;
        }

        // First counter of the new run, which may fall below 1 after a wrap. In the 250 to 3 case
        // it is 3 - 8 + 1 = -4, which GetFixedEventCount maps to 251.
        int localCounter = (EventCounter - eventCountDelta) + 1;

        // The reply holds at most five byte pairs, so anything beyond five is reported as lost. In
        // the example, 3 are lost and 5 are decoded.
        int lostEvents = eventCountDelta <= 5 ? 0 : eventCountDelta - 5;
        eventCountDelta -= lostEvents;

        // Lost entries take the oldest counters so the list stays in counter order: 251, 252, 253,
        // then 254, 255, 1, 2, 3.
        for (int i = 0; i < lostEvents; i++)
        {
          ReadLostEventData(cheadEvents, localCounter++);
        }

        for (int i = 0; i < eventCountDelta; i++)
        {
          // Pairs are stored newest first from byte 1. Index delta-1 is therefore read first,
          // which keeps the list oldest first.
          ReadEventData(cheadEvents, data, eventCountDelta - i - 1, localCounter++);
        }

        Events = cheadEvents.ToArray();
      }

      /// <summary>
      /// Maps counters of 0 or below back into 1..255 by adding 255; positive values pass through
      /// unchanged.
      /// </summary>
      private static int GetFixedEventCount(int eventCounter)
      {
        if (eventCounter < 1)
        {
          return eventCounter + 255;
        }

        return eventCounter;
      }

      /// <summary>
      /// These events have no data in the reply, so each becomes an ErrorEvent with Unknown type
      /// and code that keeps only its counter.
      /// </summary>
      private static void ReadLostEventData(List<Event> generatedEvents, int eventCounter)
      {
        generatedEvents.Add(new ErrorEvent
                            {
                              EventType = BillValidatorEventType.Unknown,
                              ErrorCode = BillValidatorEventCode.Unknown,
                              EventCounter = GetFixedEventCount(eventCounter)
                            });
      }

      private static void ReadEventData(List<Event> generatedEvents,
                                        byte[] data,
                                        int eventIndex,
                                        int eventCounter)
      {
        // Each event is two bytes after the counter byte: pair k sits at bytes 1 + 2k and 2 + 2k.
        byte notePositionOrError = data[1 + (2 * eventIndex)];
        byte sorterPathOrErrorCode = data[2 + (2 * eventIndex)];

        Event evt;
        // A zero first byte marks an error whose code is the second byte; otherwise the first byte
        // is the note position.
        if (notePositionOrError == 0)
        {
          BillValidatorEventCode errorCode = (BillValidatorEventCode)sorterPathOrErrorCode;
          evt = new ErrorEvent
                {
                  EventType = BillValidatorEventTypeHelper.FromEventCode(errorCode),
                  ErrorCode = errorCode
                };
        }
        else
        {
          byte notePosition = notePositionOrError;
          evt = new BillEvent
                {
                  EventType = sorterPathOrErrorCode == 0
                                ? BillValidatorEventType.Credit
                                : BillValidatorEventType.PendingCredit,
                  NotePosition = notePosition,
                  SorterPath = sorterPathOrErrorCode
                };
        }

        evt.EventCounter = GetFixedEventCount(eventCounter);
        generatedEvents.Add(evt);
      }
    }

    private static readonly Command<Payload, Response, Header, Header> command = new Command<Payload, Response, Header, Header>(Header.ReadBillEvents);

    /// <summary>
    /// eventCounter is both input and output. Pass -1 before the first poll, then pass the value
    /// this method writes back.
    /// </summary>
    public static Event[] Execute(ref int eventCounter, ICommandContext commandContext)
    {
      Response response = command.Execute(commandContext,
                                           new Payload
                                           {
                                             EventCounter = eventCounter
                                           });
      // Without a reply the caller's counter is left unchanged, so the next poll counts from the
      // same base.
      if (response.ReceivedResponse)
      {
        eventCounter = response.EventCounter;
      }

      return response.Events;
    }
  }
}
