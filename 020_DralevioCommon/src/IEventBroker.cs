/*
 * Raises events by name: handlers register under an event name as EventHandler delegates or as
 * Action delegates with one to seven parameters, and FireEvent or FireEventT raises the named
 * event with matching arguments. Every add form has an overload that takes a priority and an
 * asynchronous flag; the remove forms take only the name and the delegate.
 */
using System;

namespace Dralevio.Common
{
  /// <summary>
  /// Levels are short values spaced 100 apart, from Lowest at 0 to Highest at 400, so a cast such
  /// as (e_EventHandlerPriority)250 falls between Medium and High.
  /// </summary>
  public enum e_EventHandlerPriority : short
  {
    Lowest      = 0,
    Low         = 100,
    Medium      = 200,
    High        = 300,
    Highest     = 400
  }

  public interface IEventBroker
  {
    void AddHandler(string eventName, EventHandler handler);
    /// <summary>
    /// The shorter overloads supply no priority or asynchronous flag of their own.
    /// </summary>
    void AddHandler(string eventName, EventHandler handler, 
      e_EventHandlerPriority priority,
      bool isAsynchronous);
    /// <summary>
    /// AddHandlerT, RemoveHandlerT and FireEventT come in the same arities, from one through seven
    /// type parameters.
    /// </summary>
    void AddHandlerT<T>(string eventName, Action<T> handler);
    void AddHandlerT<T>(string eventName, Action<T> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1,T2>(string eventName, Action<T1,T2> handler);
    void AddHandlerT<T1,T2>(string eventName, Action<T1,T2> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1,T2,T3>(string eventName, Action<T1, T2, T3> handler);
    void AddHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler);
    void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler);
    void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler);
    void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler);
    void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler, e_EventHandlerPriority priority, bool isAsynchronous);
    void RemoveHandler(string eventName, EventHandler handler);
    void RemoveHandlerT<T>(string eventName, Action<T> handler);
    void RemoveHandlerT<T1,T2>(string eventName, Action<T1,T2> handler);
    void RemoveHandlerT<T1,T2,T3>(string eventName, Action<T1,T2,T3> handler);
    void RemoveHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler);
    void RemoveHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler);
    void RemoveHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler);
    void RemoveHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler);

    /// <summary>
    /// The untyped form carries a sender and EventArgs, the two arguments of the EventHandler
    /// delegate used by AddHandler.
    /// </summary>
    void FireEvent(string eventName, object sender, EventArgs eventArgs);
    /// <summary>
    /// The typed forms pass one value per type parameter, matching the Action arity used by
    /// AddHandlerT.
    /// </summary>
    void FireEventT<T>(string eventName, T value);
    void FireEventT<T1, T2>(string eventName, T1 value1, T2 value2);
    void FireEventT<T1, T2, T3>(string eventName, T1 value1, T2 value2, T3 value3);
    void FireEventT<T1, T2, T3, T4>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4);
    void FireEventT<T1, T2, T3, T4, T5>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5);
    void FireEventT<T1, T2, T3, T4, T5, T6>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6);
    void FireEventT<T1, T2, T3, T4, T5, T6, T7>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7);
  }
}
