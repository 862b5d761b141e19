/*
 * Publish/subscribe broker that keys handler lists by event name and calls them in descending
 * priority order when an event is fired. Every add overload funnels into AddDelegate and every
 * remove overload into RemoveDelegate, and both edit the shared dictionary while holding a lock on
 * it. Firing takes an array snapshot of the entry list under the same lock, then invokes handlers
 * outside it, so handlers may add or remove handlers. Handlers with the same effective priority
 * share one entry as a multicast delegate. Asynchronous handlers get 50 added to their priority,
 * so they sort ahead of synchronous handlers with the same base priority and never merge with
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dralevio.Common
{
  public class k_EventBroker : IEventBroker
  {
    /// <summary>
    /// Maps each event name to its entries, kept sorted by descending Priority; it is also the lock
    /// object for every read and write of those lists.
    /// </summary>
    private readonly Dictionary<string, List<EventEntry>> _events;

    public k_EventBroker()
    {
      _events = new();
    }

    /// <summary>
    /// Places the handler by effective priority, either as a new entry or by merging it into an
    /// existing entry with an equal priority. All handlers merged into one entry must have the same
    /// delegate type, because Delegate.Combine throws ArgumentException otherwise.
    /// </summary>
    private void AddDelegate(string eventName, Delegate handler, e_EventHandlerPriority priority, bool isAsynchronous)
    {
      // Example: an asynchronous handler with base priority 2 is stored with priority 52, while a
      // synchronous one stays at 2.
      short entryPriority = (short)(isAsynchronous ? priority + 50 : priority);

      lock (_events)
        if (_events.TryGetValue(eventName, out List<EventEntry> eventEntries))
        {
          // Finds the first entry with a strictly lower priority. Example: with priorities [60,
          // 10, 5], a new 10 gives index 2, so it lands after every entry of equal or higher
          // priority.
          int index = eventEntries.FindIndex((eventEntry) => eventEntry.Priority < entryPriority);

          // No lower entry exists, so the handler goes at the end.
          if (index == -1)
            index = eventEntries.Count;

          // The entry just before the insertion point is the last one with a priority greater than
          // or equal to the new one. If that priority is equal, Combine appends the handler to it,
          // so handlers of equal priority run in the order they were registered.
          if (index == 0 || eventEntries[index - 1].Priority != entryPriority)
            eventEntries.Insert(index, new(handler, entryPriority, isAsynchronous));

          else
            eventEntries[index - 1].Handler = Delegate.Combine(eventEntries[index - 1].Handler, handler);
        }

        else
        {
          // The first handler for an unknown name starts a one-entry list.
          eventEntries = new()
            {
              new(handler, entryPriority, isAsynchronous),
            };

          _events.Add(eventName, eventEntries);
        }
    }

    /// <summary>
    /// Removes the handler from every entry under the name, whatever its priority. Delegate.Remove
    /// takes out only its last occurrence within each entry, so a handler added twice at one
    /// priority needs two removals.
    /// </summary>
    private void RemoveDelegate(string eventName, Delegate handler)
    {
      lock (_events)
      {
        // An unknown event name makes removal a no-op.
        if (!_events.TryGetValue(eventName, out List<EventEntry> eventEntries))
          return;

        for (int i = 0; i < eventEntries.Count; i++)
        {
          EventEntry eventEntry = eventEntries[i];

          // Delegate.Remove returns the entry unchanged if the handler is not in it, and null when
          // nothing is left.
          eventEntry.Handler = Delegate.Remove(eventEntry.Handler, handler);

          // The decrement makes the loop recheck index i, so the entry that shifted into that slot
          // is not skipped.
          if (eventEntry.Handler == null)
            eventEntries.RemoveAt(i--);
        }

        // An empty list is dropped, so later fires of this name return early through
        // TryGetEventEntries.
        if (eventEntries.Count == 0)
          _events.Remove(eventName);
      }
    }

    /// <summary>
    /// The array is a snapshot of the list only, not of each entry's Handler field. A Combine or
    /// Remove on an entry the fire loop has not reached yet is still seen by that loop.
    /// </summary>
    private bool TryGetEventEntries(string eventName, out EventEntry[] eventEntries)
    {
      lock (_events)
      {
        eventEntries = _events.TryGetValue(eventName, out List<EventEntry> entryList) ? entryList.ToArray() : null;

        return eventEntries != null;
      }
    }

    /// <summary>
    /// Defaults to Medium priority and synchronous invocation.
    /// </summary>
    public void AddHandler(string eventName, EventHandler handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandler(string eventName, EventHandler handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    /// <summary>
    /// Each Action overload stores the delegate unchanged. Its type arguments must exactly match
    /// the FireEventT overload used for that name, because firing casts to that exact Action type
    /// and throws InvalidCastException on a mismatch.
    /// </summary>
    public void AddHandlerT<T>(string eventName, Action<T> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T>(string eventName, Action<T> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2>(string eventName, Action<T1, T2> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2>(string eventName, Action<T1, T2> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
        => AddDelegate(eventName, handler, e_EventHandlerPriority.Medium, false);

    public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler, e_EventHandlerPriority priority, bool isAsynchronous)
        => AddDelegate(eventName, handler, priority, isAsynchronous);

    /// <summary>
    /// The delegate passed in must equal the one that was added (same target and method) for
    /// Delegate.Remove to find it.
    /// </summary>
    public void RemoveHandler(string eventName, EventHandler handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T>(string eventName, Action<T> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2>(string eventName, Action<T1, T2> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler)
        => RemoveDelegate(eventName, handler);

    public void RemoveHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
        => RemoveDelegate(eventName, handler);

    /// <summary>
    /// Synchronous entries run on the caller's thread in priority order, so an exception from one
    /// stops the entries after it. Asynchronous entries are queued with Task.Run and not awaited,
    /// so they may finish in any order relative to the others, and their exceptions stay inside
    /// their tasks. The queued lambda reads eventEntry.Handler when it runs rather than when it is
    /// queued.
    /// </summary>
    public void FireEvent(string eventName, object sender, EventArgs eventArgs)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((EventHandler)eventEntry.Handler)(sender, eventArgs);

        else
          Task.Run(() => ((EventHandler)eventEntry.Handler)(sender, eventArgs));
    }

    /// <summary>
    /// Same dispatch as FireEvent, except that the handler is cast to Action&lt;T&gt; and receives
    /// the single value.
    /// </summary>
    public void FireEventT<T>(string eventName, T value)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T>)eventEntry.Handler)(value);

        else
          Task.Run(() => ((Action<T>)eventEntry.Handler)(value));
    }

    public void FireEventT<T1, T2>(string eventName, T1 value1, T2 value2)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2>)eventEntry.Handler)(value1, value2);

        else
          Task.Run(() => ((Action<T1, T2>)eventEntry.Handler)(value1, value2));
    }

    public void FireEventT<T1, T2, T3>(string eventName, T1 value1, T2 value2, T3 value3)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2, T3>)eventEntry.Handler)(value1, value2, value3);

        else
          Task.Run(() => ((Action<T1, T2, T3>)eventEntry.Handler)(value1, value2, value3));
    }

    public void FireEventT<T1, T2, T3, T4>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2, T3, T4>)eventEntry.Handler)(value1, value2, value3, value4);

        else
          Task.Run(() => ((Action<T1, T2, T3, T4>)eventEntry.Handler)(value1, value2, value3, value4));
    }

    public void FireEventT<T1, T2, T3, T4, T5>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2, T3, T4, T5>)eventEntry.Handler)(value1, value2, value3, value4, value5);

        else
          Task.Run(() => ((Action<T1, T2, T3, T4, T5>)eventEntry.Handler)(value1, value2, value3, value4, value5));
    }

    public void FireEventT<T1, T2, T3, T4, T5, T6>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2, T3, T4, T5, T6>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6);
        else
          Task.Run(() => ((Action<T1, T2, T3, T4, T5, T6>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6));
    }

    /// <summary>
    /// Seven values is the largest arity any AddHandlerT, RemoveHandlerT or FireEventT overload
    /// offers.
    /// </summary>
    public void FireEventT<T1, T2, T3, T4, T5, T6, T7>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7)
    {
      if (!TryGetEventEntries(eventName, out EventEntry[] eventEntries))
        return;

      foreach (EventEntry eventEntry in eventEntries)
        if (!eventEntry.Asynchronous)
          ((Action<T1, T2, T3, T4, T5, T6, T7>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6, value7);
        else
          Task.Run(() => ((Action<T1, T2, T3, T4, T5, T6, T7>)eventEntry.Handler)(value1, value2, value3, value4, value5, value6, value7));
    }

    /// <summary>
    /// Holds one event's handlers at one priority. Handler may be a multicast delegate, and it is
    /// mutable so that Combine and Remove can replace it inside the shared list.
    /// </summary>
    private class EventEntry
    {
      internal Delegate Handler;
      /// <summary>
      /// Effective priority: the enum value, plus 50 for asynchronous handlers.
      /// </summary>
      internal readonly short Priority;
      internal readonly bool Asynchronous;

      public EventEntry(Delegate handler, short priority, bool asynchronous)
      {
        Handler = handler;
        Priority = priority;
        Asynchronous = asynchronous;
      }
    }
  }
}
