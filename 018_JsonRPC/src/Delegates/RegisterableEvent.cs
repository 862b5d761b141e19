using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using JsonRPC.Messages.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Delegates
{
	internal class RegisterableEvent : IDisposable
	{
		private static readonly IdIntValue IdValue = new IdIntValue(0);
		internal static readonly IdIntValue HandlerIdValue = new IdIntValue(0);

		public class RegisteredEventCaller : ClientConnectionEventCaller, IDisposable
		{
			private readonly RegisterableEvent owner;
			private static readonly IdIntValue EventIdValue = new IdIntValue(0);
			internal Delegate Delegate;

			#region Public properties

			public bool NeedsResponse => false;
			public int HandlerId => this.handlerId;

			#endregion

			#region Constructor & destructor

			public RegisteredEventCaller(
				int handlerId, ClientConnection caller, RegisterableEvent owner, JsonSerializer serializer)
				: base(caller, handlerId, serializer)
			{
				this.owner = owner;

				if (this.connection != null)
				{
					this.connection.Disconnected += this.ClientConnection_ClientDisconnected;
				}
			}

			public void Dispose()
			{
				if (this.connection != null)
				{
					this.connection.Disconnected -= this.ClientConnection_ClientDisconnected;
				}
			}

			#endregion

			#region Event handling

			private void ClientConnection_ClientDisconnected(ClientConnection connection)
			{
				this.owner?.Remove(this);
			}

			#endregion

			#region Parameter convertion

			protected override JArray ConvertParameters(object[] parameters)
			{
				var result = new JArray();

				foreach (var parameter in parameters)
				{
					this.owner.Owner.MarkRpcInstanceUsage(parameter, this.connection);

					if (parameter is IConnectionDependentResource resource)
					{
						this.owner.Owner.RegisterConnectionDependentResourceUsage(resource, this.connection);
					}

					result.Add(ObjectToJson.From(parameter, this.serializer, false));
				}

				return result;
			}

			#endregion

			#region Event response handling

			protected override WaitHandle GetWaitForEventResponseWaitHandle(int eventId)
			{
				var syncRoot = new object();
				var waitHandle = new ManualResetEvent(false);

				void OnEventResponseReceived(EventResponse response)
				{
					if (response.EventId != eventId)
					{
						return;
					}

					finishWaiting();
				}

				void OnConnectionDisconnected(ClientConnection sender)
				{
					finishWaiting();
				}

				void finishWaiting()
				{
					lock (syncRoot)
					{
						if (waitHandle == null)
						{
							return;
						}

						this.connection.Disconnected -= OnConnectionDisconnected;
						this.owner.Owner.EventResponseReceived -= OnEventResponseReceived;

						waitHandle.Set();
						waitHandle = null;
					}
				}

				this.connection.Disconnected += OnConnectionDisconnected;
				this.owner.Owner.EventResponseReceived += OnEventResponseReceived;

				return waitHandle;
			}

			protected override int? GetNewEventId()
				=> this.NeedsResponse ? (int?)RegisteredEventCaller.EventIdValue.Next : null;

			#endregion
		}

		private readonly object syncRoot = new object();
		public EventInfo EventInfo;
		public string EventName;
		public object Instance;
		internal readonly Action<string> OnError;
		public IMessageHandler Owner;
		public List<RegisteredEventCaller> Handlers = new List<RegisteredEventCaller>();
		private MessageCapableInstanceDescriptor messageCapableInstanceDescriptor;
		public int InstanceId = RegisterableEvent.IdValue.Next;

		/// <summary>
		/// Instantiates a new instance of
		/// <see cref="RegisterableEvent"/> to call the registered targets
		/// when this event is raised on the <see cref="Instance"/>.
		/// </summary>
		/// <param name="owner">The message handler that manages this
		/// event using this object.</param>
		/// <param name="instance">The object instance which raises
		/// the event.</param>
		/// <param name="eventInfo">This object instance will use the
		/// method specified in this EventInfo object to register and
		/// unregister methods to the event in the instance.</param>
		/// <param name="eventName">The name of the event to use when
		/// sending event messages to the event handler descriptors.
		/// </param>
		/// <param name="onError">The action to execute when this
		/// instance have to report an error.</param>
		public RegisterableEvent(
			IMessageHandler owner, object instance, EventInfo eventInfo, string eventName, Action<string> onError)
		{
			this.OnError = error => onError($"{eventName}: {error}");
			this.Owner = owner;
			this.Instance = instance;
			this.EventInfo = eventInfo;
			this.EventName = eventName;
		}

		/// <summary>
		/// Instantiates a new instance of
		/// <see cref="RegisterableEvent"/> to call the registered targets
		/// when the instance of the <paramref name="messageCapableInstanceDescriptor"/>
		/// raises the event specified in <paramref name="eventInfo"/>.
		/// </summary>
		/// <param name="owner">The message handler that manages this
		/// event using this object.</param>
		/// <param name="messageCapableInstanceDescriptor">The descriptor of the
		/// object instance which raises the event.</param>
		/// <param name="eventInfo">This object instance will use the
		/// method specified in this EventInfo object to register and
		/// unregister methods to the event in the instance.</param>
		/// <param name="eventName">The name of the event to use when
		/// sending event messages to the event handler descriptors.
		/// </param>
		/// <param name="onError">The action to execute when this
		/// instance have to report an error.</param>
		public RegisterableEvent(
			IMessageHandler owner,
			MessageCapableInstanceDescriptor messageCapableInstanceDescriptor,
			EventInfo eventInfo,
			string eventName,
			Action<string> onError)
		{
			this.OnError = error => onError($"{eventName}: {error}");
			this.Owner = owner;
			this.Instance = messageCapableInstanceDescriptor.Instance;
			this.EventInfo = eventInfo;
			this.EventName = eventName;
			this.messageCapableInstanceDescriptor = messageCapableInstanceDescriptor;
		}

		/// <summary>
		/// Removes all registrations made on the <see cref="EventInfo"/> registration method.
		/// </summary>
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				while (this.Handlers.Any())
				{
					// Remove() removes 'this.Handler[0]'
					this.Remove(this.Handlers[0]);
				}
			}
		}

		public void Add(RegisteredEventCaller registeredEventCaller, Delegate delegateInstance)
		{
			lock (this.syncRoot)
			{
				registeredEventCaller.OnCanCallEvent += this.DelegateTarget_OnCanCallEvent;
				this.EventInfo?.AddEventHandler(this.Instance, delegateInstance);
				this.Handlers.Add(registeredEventCaller);
			}
		}

		/// <summary>
		/// Removes one registration.
		/// </summary>
		public void Remove(RegisteredEventCaller registeredEventCaller)
		{
			lock (this.syncRoot)
			{
				if (this.EventInfo != null)
				{
					this.EventInfo.RemoveEventHandler(this.Instance, registeredEventCaller.Delegate);
				}

				this.Handlers.Remove(registeredEventCaller);

				registeredEventCaller.OnCanCallEvent -= this.DelegateTarget_OnCanCallEvent;
				registeredEventCaller.Dispose();
			}
		}

		public bool Remove(int handlerId)
		{
			lock (this.syncRoot)
			{
				var handler = this.Handlers.FirstOrDefault(h => h.HandlerId == handlerId);
				if (handler == null)
				{
					return false;
				}

				this.Remove(handler);

				return true;
			}
		}

		private void DelegateTarget_OnCanCallEvent(ClientConnectionEventCaller caller, ref bool canCallEvent)
		{
			if (!canCallEvent)
			{
				// Do not allow calls to the event just because
				// of being unregistered here.
				return;
			}
			
			// NOTE: Not in unregister handler is the prefferable check point, since
			//		 a client can send an event request to exit and the message might
			//		 not have arrived yet.
			canCallEvent = !(this.messageCapableInstanceDescriptor?.IsUnregistering ?? false);
		}
	}
}
