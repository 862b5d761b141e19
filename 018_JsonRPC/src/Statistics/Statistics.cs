/*
 * Gathers traffic entries in a thread-safe collection. Each add stores the text along with its
 * ASCII byte count. Collect drains what is present, so a given entry is returned by only one
 * Collect call.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

namespace JsonRPC.Statistics
{
	public class Statistics : IStatistics
	{
		private readonly BlockingCollection<Entry> collected = new BlockingCollection<Entry>();

		public void AddSentEntry(string sender, string data)
		{
			var size = Encoding.ASCII.GetByteCount(data);
			collected.Add(new Entry
			{
				Sender = sender,
				SentBytes = size,
				Sent = data
			});
		}

		public void AddReceivedEntry(string sender, string data)
		{
			var size = Encoding.ASCII.GetByteCount(data);
			collected.Add(new Entry
			{
				Sender = sender,
				ReceivedBytes = size,
				Received = data
			});
		}

		public Entry[] Collect()
		{
			var entries = new List<Entry>();

			while (true)
			{
				// TryTake without a timeout returns false once the collection is empty, which ends
				// the drain.
				if (!collected.TryTake(out var entry))
				{
					break;
				}

				entries.Add(entry);
			}

			return entries.ToArray();
		}
	}
}
