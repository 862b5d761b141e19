/*
 * Polls a coin acceptor's buffered credit and error queue and turns the reply into typed events,
 * oldest first. The caller keeps the last seen counter and passes it by reference to Execute. The
 * Response reads the latest counter from the first data byte, counts new events across the 1..255
 * wrap, and decodes up to five byte pairs. Those pairs become errors, rejected coins, accepted
 * coin positions or, when a context option bit is set, coin values. Any events beyond five become
 * UnspecifiedAlarmCode errors that keep only their counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CCTalk.Devices;

namespace CCTalk.Commands.CoinAcceptor
{
  public static class ReadBufferedCreditOrErrorCodes
  {
    public enum EventTypes
    {
      Error,
      Rejected,
      Accepted,
      Escrowed
    }

    /// <summary>
    /// Base event; EventCounter is the wrap-corrected number in 1..255.
    /// </summary>
    public abstract class Event
    {
      public int EventCounter;
      public EventTypes EventType;

      public override string ToString()
      {
        return $"EventCounter: {EventCounter} EventType: {EventType}";
      }
    }

    public class ErrorEvent : Event
    {
      public CoinAcceptorErrorCode ErrorCode;

      public override string ToString()
      {
        return $"{base.ToString()} Error {ErrorCode}";
      }
    }

    public class CoinEvent : Event
    {
      public byte CoinPosition;

      public byte SorterRoute;

      /// <summary>
      /// Escrowed has no case of its own and falls to the default text, which prints the event type
      /// before the position.
      /// </summary>
      public override string ToString()
      {
        switch (EventType)
        {
          case EventTypes.Rejected:
            return $"{base.ToString()} Coin {CoinPosition} rejected SorterPath: {(SorterRoute == 0 ? "NotSupported" : SorterRoute.ToString())}";

          case EventTypes.Accepted:
            return $"{base.ToString()} Coin {CoinPosition} accepted SorterPath: {(SorterRoute == 0 ? "NotSupported" : SorterRoute.ToString())}";

          default:
            return $"{base.ToString()} {EventType}: {CoinPosition} SorterPath: {(SorterRoute == 0 ? "NotSupported" : SorterRoute.ToString())}";
        }
      }
    }

    /// <summary>
    /// Produced instead of CoinEvent when the CCTALK_OPTION_CVFFORMAT bit is set. Value comes from
    /// the first byte of the pair.
    /// </summary>
    public class CoinValueEvent : Event
    {
      public decimal Value;

      public override string ToString()
      {
        return $"{base.ToString()} Value: {Value}";
      }
    }

    public class Payload : ICommandPayload
    {
      /// <summary>
      /// Last counter the caller saw, or -1 before the first poll. AsBytes is empty, so it is not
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
      /// Counter after this poll, or 0 when the device reports none; Execute copies it to the
      /// caller.
      /// </summary>
      public int EventCounter;

      public Event[] Events = Array.Empty<Event>();

      public override void OnCommandSucceeded()
      {
        CommandObserverBlock.IsRepeatingCommandBlock = true;

        StringBuilder entryMessage = new StringBuilder();
        if (Events.Length > 0)
        {
          entryMessage.AppendLine($"{Events.Length} new events:");
          if (Events.Length > 5)
          {
            entryMessage.AppendLine($"\t\t{Events.Length - 5} lost events");
          }

          // With fewer than five events, Skip gets a negative count and returns all of them. With
          // more, only the last five are listed after the lost count.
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
        Payload query = (Payload)payload;
        // The previous counter comes from the payload, because the reply carries only the latest
        // one.
        EventCounter = query.EventCounter;

        List<Event> cheadEvents = new List<Event>();

        byte[] data = responseFrame.Data;
        byte latestEventCounter = data[0];

        // Zero means no buffered events; the counter is reset to 0 and Events stays empty.
        if (latestEventCounter == 0)
        {
          // no events
          EventCounter = 0;
          return;
        }

        int eventCountDelta;
        // With no prior counter, all events up to the latest count as new. For example, latest 9
        // gives 9, of which 4 are lost.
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
            // Wrap case: the counter skips 0, so previous 254 and latest 2 give 2 + 255 - 254 = 3
            // new events.
            eventCountDelta = latestEventCounter + 255 - EventCounter;
          }

          EventCounter = latestEventCounter;
        }

        // First new counter, which may be 0 or negative after a wrap. Here 2 - 3 + 1 = 0, so the
        // three events get 255, 1 and 2 after GetFixedEventCount.
        int localCounter = (EventCounter - eventCountDelta) + 1;

        // Only five pairs fit in the reply, so the oldest excess events are lost and take the
        // first counters.
        int lostEvents = eventCountDelta <= 5 ? 0 : eventCountDelta - 5;
        eventCountDelta -= lostEvents;

        for (int i = 0; i < lostEvents; i++)
        {
          ReadLostEventData(cheadEvents, localCounter++);
        }

        for (int i = 0; i < eventCountDelta; i++)
        {
          // Pairs are stored newest first. Index delta-1 is therefore read first, and the list
          // ends up oldest first.
          ReadEventData(context, cheadEvents, data, eventCountDelta - i - 1, localCounter++);
        }

        Events = cheadEvents.ToArray();
      }

      /// <summary>
      /// Brings 0 and negative counters back into 1..255 by adding 255.
      /// </summary>
      private static int GetFixedEventCount(int eventCounter)
      {
        if (eventCounter < 1)
        {
          return eventCounter + 255;
        }

        return eventCounter;
      }

      private static void ReadLostEventData(List<Event> generatedEvents, int eventCounter)
      {
        // Lost events carry no data, so they are marked with UnspecifiedAlarmCode and keep only
        // their counter.
        generatedEvents.Add(new ErrorEvent
                            {
                              EventType = EventTypes.Error,
                              ErrorCode = CoinAcceptorErrorCode.UnspecifiedAlarmCode,
                              EventCounter = GetFixedEventCount(eventCounter)
                            });
      }

      private static void ReadEventData(ICommandContext context,
                                        List<Event> generatedEvents,
                                        byte[] data,
                                        int eventIndex,
                                        int eventCounter)
      {
        // Pair k of the reply sits at bytes 1 + 2k and 2 + 2k, after the counter byte.
        byte errorOrCoinAccepted = data[1 + (2 * eventIndex)];
        byte errorCodeOrSorterRoute = data[2 + (2 * eventIndex)];

        // A zero first byte means the second byte is an error or reject code; any other value is
        // an accepted coin.
        if (errorOrCoinAccepted == 0)
        {
          byte errorOrRejectCode = errorCodeOrSorterRoute;
          generatedEvents.Add(new ErrorEvent
                              {
                                EventType = EventTypes.Error,
                                ErrorCode = (CoinAcceptorErrorCode)errorOrRejectCode,
                                EventCounter = GetFixedEventCount(eventCounter)
                              });
          // Codes 128 to 158 also name a rejected coin, so one pair yields two events with the
          // same counter: the error, then a Rejected CoinEvent with position code - 127 (code 130
          // gives coin 3).
          if (errorOrRejectCode >= 128 && errorOrRejectCode <= 128 + 30)
          {
            int coinReject = errorOrRejectCode - 127;
            generatedEvents.Add(
                                new CoinEvent
                                {
                                  EventType = EventTypes.Rejected,
                                  CoinPosition = (byte)coinReject,
                                  EventCounter = GetFixedEventCount(eventCounter)
                                });
          }
        }
        else
        {
          byte coinIndex = errorOrCoinAccepted;
          // When the CCTALK_OPTION_CVFFORMAT bit is set, the first byte is a value rather than a
          // position and the sorter byte is unused. The low 7 bits give the value and the top bit
          // multiplies it by 10, so 0x85 gives 5 × 10 = 50.
          if ((context.OptionFlags & CCTALK_OPTION_CVFFORMAT) > 0)
          {
            bool isSuperCoin = (errorOrCoinAccepted & 0x80) > 0;
            decimal value = errorOrCoinAccepted & 0x7F;
            if (isSuperCoin)
            {
              value *= 10;
            }

            generatedEvents.Add(new CoinValueEvent
                                {
                                  EventType = EventTypes.Accepted,
                                  Value = value,
                                  EventCounter = GetFixedEventCount(eventCounter)
                                });
          }
          else
          {
            // Otherwise the first byte is the coin position and the second is the sorter route,
            // where 0 prints as NotSupported.
            generatedEvents.Add(
                                new CoinEvent
                                {
                                  EventType = EventTypes.Accepted,
                                  CoinPosition = coinIndex,
                                  SorterRoute = errorCodeOrSorterRoute,
                                  EventCounter = GetFixedEventCount(eventCounter)
                                });
          }
        }
      }
    }

    /// <summary>
    /// Bit 0 of ICommandContext.OptionFlags, tested in ReadEventData to choose value decoding.
    /// </summary>
    internal const int CCTALK_OPTION_CVFFORMAT = 0x01;
    private static readonly Command<Payload, Response, Header, Header> command = new Command<Payload, Response, Header, Header>(Header.ReadBufferedCreditOrErrorCodes);

    /// <summary>
    /// eventCounter is read and written: start with -1, then pass back what this call stored.
    /// </summary>
    public static Event[] Execute(ref int eventCounter, ICommandContext commandContext)
    {
      Response response = command.Execute(commandContext,
                                           new Payload
                                           {
                                             EventCounter = eventCounter
                                           });
      // The caller's counter changes only when a reply arrived, so the next poll measures from the
      // same counter after a miss.
      if (response.ReceivedResponse)
      {
        eventCounter = response.EventCounter;
      }

      return response.Events;
    }
  }
}
