/*
 * A MessageBusException that keeps the response status and content it was given. Its message ends
 * with the status name from ToString. Content is stored as passed, with no null check.
 */
using System;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
	[Serializable]
	public class ServerException : MessageBusException
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly MessageResponseStatus mStatus;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object mContent;

		public ServerException(MessageResponseStatus status, object content)
		: base("The server returned error. Server Status = " + status.ToString())
		{
			mStatus = status;
			mContent = content;
		}

		public MessageResponseStatus Status => mStatus;
		public object Content => mContent;
	}
}
