namespace Dralevio.Common
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Synchronous variant of the event broker based on dictionary of delegates
	/// </summary>
	public class SyncEventBroker : IEventBroker
	{
		private readonly Dictionary<string, Delegate> _handlers;

		/// <summary>
		/// Creates instance of the broker
		/// </summary>
		public SyncEventBroker()
		{
			_handlers = new Dictionary<string, Delegate>();
		}

		private void AddHandler(string eventName, Delegate handler)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				_handlers[eventName] = Delegate.Combine(eventDelegate, handler);
			else
				_handlers.Add(eventName, handler);
		}

		private void RemoveHandler(string eventName, Delegate handler)
		{
			Delegate eventDelegate;
			if (!_handlers.TryGetValue(eventName, out eventDelegate)) return;

			eventDelegate = Delegate.Remove(eventDelegate, handler);
			if (eventDelegate != null)
				_handlers[eventName] = eventDelegate;
			else
				_handlers.Remove(eventName);
		}

		#region IEventBroker Members

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandler(string eventName, EventHandler handler)
		{
			AddHandler(eventName, (Delegate)handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandler(string eventName, EventHandler handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T>(string eventName, Action<T> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T>(string eventName, Action<T> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}
		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2>(string eventName, Action<T1, T2> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2>(string eventName, Action<T1, T2> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
		{
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Adds new event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		/// <param name="priority">Priority of the event handler</param>
		/// <param name="isAsynchronous">Sign if event handler should be processed asynchronously</param>
		public void AddHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler, e_EventHandlerPriority priority, bool isAsynchronous)
		{
			if (isAsynchronous || priority != e_EventHandlerPriority.Medium) throw new NotSupportedException();
			AddHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandler(string eventName, EventHandler handler)
		{
			RemoveHandler(eventName, (Delegate)handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T>(string eventName, Action<T> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2>(string eventName, Action<T1, T2> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2, T3, T4, T5>(string eventName, Action<T1, T2, T3, T4, T5> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2, T3, T4, T5, T6>(string eventName, Action<T1, T2, T3, T4, T5, T6> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Removes existing event handler
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="handler">Event handler</param>
		public void RemoveHandlerT<T1, T2, T3, T4, T5, T6, T7>(string eventName, Action<T1, T2, T3, T4, T5, T6, T7> handler)
		{
			RemoveHandler(eventName, handler);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="sender">Event sender</param>
		/// <param name="eventArgs">Event args</param>
		public void FireEvent(string eventName, object sender, EventArgs eventArgs)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((EventHandler)eventDelegate)(sender, eventArgs);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value">The argument to pass to the event handler</param>
		public void FireEventT<T>(string eventName, T value)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T>)eventDelegate)(value);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		public void FireEventT<T1, T2>(string eventName, T1 value1, T2 value2)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2>)eventDelegate)(value1, value2);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		/// <param name="value3">The third argument to pass to the event handler</param>
		public void FireEventT<T1, T2, T3>(string eventName, T1 value1, T2 value2, T3 value3)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2, T3>)eventDelegate)(value1, value2, value3);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		/// <param name="value3">The third argument to pass to the event handler</param>
		/// <param name="value4">The fourth argument to pass to the event handler</param>
		public void FireEventT<T1, T2, T3, T4>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2, T3, T4>)eventDelegate)(value1, value2, value3, value4);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		/// <param name="value3">The third argument to pass to the event handler</param>
		/// <param name="value4">The fourth argument to pass to the event handler</param>
		/// <param name="value5">The fifth argument to pass to the event handler</param>
		public void FireEventT<T1, T2, T3, T4, T5>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2, T3, T4, T5>)eventDelegate)(value1, value2, value3, value4, value5);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		/// <param name="value3">The third argument to pass to the event handler</param>
		/// <param name="value4">The fourth argument to pass to the event handler</param>
		/// <param name="value5">The fifth argument to pass to the event handler</param>
		/// <param name="value6">The sixth argument to pass to the event handler</param>
		public void FireEventT<T1, T2, T3, T4, T5, T6>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2, T3, T4, T5, T6>)eventDelegate)(value1, value2, value3, value4, value5, value6);
		}

		/// <summary>
		/// Fires event
		/// </summary>
		/// <param name="eventName">Event name</param>
		/// <param name="value1">The first argument to pass to the event handler</param>
		/// <param name="value2">The second argument to pass to the event handler</param>
		/// <param name="value3">The third argument to pass to the event handler</param>
		/// <param name="value4">The fourth argument to pass to the event handler</param>
		/// <param name="value5">The fifth argument to pass to the event handler</param>
		/// <param name="value6">The sixth argument to pass to the event handler</param>
		/// <param name="value7">The seventh argument to pass to the event handler</param>
		public void FireEventT<T1, T2, T3, T4, T5, T6, T7>(string eventName, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7)
		{
			Delegate eventDelegate;
			if (_handlers.TryGetValue(eventName, out eventDelegate))
				((Action<T1, T2, T3, T4, T5, T6, T7>)eventDelegate)(value1, value2, value3, value4, value5, value6, value7);
		}
		#endregion
	}
}
