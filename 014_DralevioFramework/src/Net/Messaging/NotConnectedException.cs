/*
 * Derives from MessageBusException and offers the usual parameterless, message and
 * message-with-inner constructors, each passing straight to the base.
 */
using System;

namespace Dralevio.Framework.Net.Messaging
{
	[Serializable]
	public class NotConnectedException : MessageBusException
	{
		public NotConnectedException()
		{
		}

		public NotConnectedException(string message) : base(message)
		{
		}

		public NotConnectedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
