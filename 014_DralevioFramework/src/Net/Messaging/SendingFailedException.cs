/*
 * Derives from MessageBusException and offers the usual parameterless, message and
 * message-with-inner constructors, each passing straight to the base.
 */
using System;

namespace Dralevio.Framework.Net.Messaging
{
	[Serializable]
	public class SendingFailedException : MessageBusException
	{
		public SendingFailedException()
		{
		}

		public SendingFailedException(string message) : base(message)
		{
		}

		public SendingFailedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
