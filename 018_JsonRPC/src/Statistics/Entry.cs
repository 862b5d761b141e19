/*
 * One traffic record: the sender, the payload text and its byte size for one direction.
 */
using System;

namespace JsonRPC.Statistics
{
	public class Entry
	{
		public string Sender;
		public long SentBytes;
		public long ReceivedBytes;

		public string Sent;
		public string Received;
		public DateTime CreatedAtUtc = DateTime.UtcNow;
	}
}
