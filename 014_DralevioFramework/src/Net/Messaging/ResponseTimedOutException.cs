/*
 * A MessageBusException whose message always starts with "Timed out". A given message is appended
 * after a space, so passing "after 5s" gives "Timed out after 5s".
 */
using System;

namespace Dralevio.Framework.Net.Messaging
{
	[Serializable]
	public class ResponseTimedOutException : MessageBusException
	{
		public ResponseTimedOutException() : base("Timed out")
		{
		}

		public ResponseTimedOutException(string message)
			: base("Timed out " + message)
		{
		}

		public ResponseTimedOutException(string message, Exception inner)
			: base("Timed out " + message, inner)
		{
		}
	}
}
